// ParticleType is the particle system's emitter type under its other name: PolytrailType, built
// from PolytrailData.
global using ParticleType = ProjectB.PolytrailType;
