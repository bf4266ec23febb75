// Stand-in for XNA 4.0's own graphics assembly, Microsoft.Xna.Framework.Graphics.dll, which
// MonoGame replaces (MonoGame puts these types in MonoGame.Framework.dll and has no such file).
// ReachHack.FixXNACaps() loads this file by name and reflects on it, so it holds only what
// ReachHack touches: the internal ProfileCapabilities class, its non-public static
// GetInstance(GraphicsProfile), and the internal limit fields, set to XNA 4.0's Reach and
// HiDef values. GraphicsProfile and SurfaceFormat are MonoGame's types. Only the assembly
// name/file is shared with XNA; the namespace also exists in MonoGame.Framework.dll.

using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
    {
    internal class ProfileCapabilities
        {
        internal bool SeparateAlphaBlend;
        internal int MaxRenderTargets;
        internal int MaxVertexSamplers;
        internal int MaxTextureSize;
        internal int MaxCubeSize;
        internal List<SurfaceFormat> ValidTextureFormats;

        // Declared before Reach/HiDef: static initializers run in textual order.
        private static readonly SurfaceFormat[] ReachFormats =
            {
            SurfaceFormat.Color,
            SurfaceFormat.Bgr565,
            SurfaceFormat.Bgra5551,
            SurfaceFormat.Bgra4444,
            SurfaceFormat.NormalizedByte2,
            SurfaceFormat.NormalizedByte4,
            SurfaceFormat.Dxt1,
            SurfaceFormat.Dxt3,
            SurfaceFormat.Dxt5,
            };

        // One shared instance per profile; callers mutate these in place.
        private static readonly ProfileCapabilities Reach = CreateReach();
        private static readonly ProfileCapabilities HiDef = CreateHiDef();

        private ProfileCapabilities()
            {
            }

        internal static ProfileCapabilities GetInstance(GraphicsProfile profile)
            {
            switch (profile)
                {
                case GraphicsProfile.Reach: return Reach;
                case GraphicsProfile.HiDef: return HiDef;
                default: throw new ArgumentOutOfRangeException(nameof(profile));
                }
            }

        private static ProfileCapabilities CreateReach()
            {
            return new ProfileCapabilities
                {
                SeparateAlphaBlend = false,
                MaxRenderTargets = 1,
                MaxVertexSamplers = 0,
                MaxTextureSize = 2048,
                MaxCubeSize = 512,
                ValidTextureFormats = new List<SurfaceFormat>(ReachFormats),
                };
            }

        private static ProfileCapabilities CreateHiDef()
            {
            var formats = new List<SurfaceFormat>(ReachFormats);
            formats.AddRange(new[]
                {
                SurfaceFormat.Alpha8,
                SurfaceFormat.Rgba1010102,
                SurfaceFormat.Rg32,
                SurfaceFormat.Rgba64,
                SurfaceFormat.Single,
                SurfaceFormat.Vector2,
                SurfaceFormat.Vector4,
                SurfaceFormat.HalfSingle,
                SurfaceFormat.HalfVector2,
                SurfaceFormat.HalfVector4,
                });
            return new ProfileCapabilities
                {
                SeparateAlphaBlend = true,
                MaxRenderTargets = 4,
                MaxVertexSamplers = 4,
                MaxTextureSize = 4096,
                MaxCubeSize = 4096,
                ValidTextureFormats = formats,
                };
            }
        }
    }
