/*
 * Checks SoundManager and the graphics capabilities on the shared game, reading library internals
 * by reflection. The tests cover cue playback through the cue list, volume clamping carried down
 * to the MonoGame audio categories, and the Reach profile limits the game raises at start. The
 * helpers look fields up by name, so they depend on the layout of the loaded audio and graphics
 * assemblies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using ProjectB;
using Xunit;

namespace ProjectB.Tests
{
    [Collection("Game")]
    public class SoundTests
    {
        private readonly GameManager m_game;

        public SoundTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        [Fact]
        public void PlaySoundPlaysTheCueThroughSoundManager()
        {
            SoundManager sounds = m_game.Sounds;
            int count = sounds.CueList.Count;

            // PlaySound is expected to append one CueHandle to CueList, so the new entry sits at
            // the old count.
            Handle<string> handle = sounds.PlaySound("snd_prp_place_01");

            Assert.Equal(count + 1, sounds.CueList.Count);
            SoundManager.CueHandle played = sounds.CueList[count];
            Assert.Equal(handle.ID, played.NameID);
            Assert.Equal("snd_prp_place_01", played.Cue.Name);
            Assert.True(played.Cue.IsPlaying);
        }

        [Fact]
        public void VolumesClampToZeroToOneAndSetTheirCategories()
        {
            SoundManager sounds = m_game.Sounds;

            // Negative values clamp to 0, both on the properties and on the "Default" and "Music"
            // categories under them.
            sounds.VolumeEffects = -2.0f;
            sounds.VolumeMusic = -2.0f;
            Assert.Equal(0.0f, sounds.VolumeEffects);
            Assert.Equal(0.0f, CategoryVolume(sounds, "Default"));
            Assert.Equal(0.0f, sounds.VolumeMusic);
            Assert.Equal(0.0f, CategoryVolume(sounds, "Music"));

            // Ends at full volume, as the game starts.
            sounds.VolumeEffects = 3.0f;
            sounds.VolumeMusic = 3.0f;
            Assert.Equal(1.0f, sounds.VolumeEffects);
            Assert.Equal(1.0f, CategoryVolume(sounds, "Default"));
            Assert.Equal(1.0f, sounds.VolumeMusic);
            Assert.Equal(1.0f, CategoryVolume(sounds, "Music"));
        }

        [Fact]
        public void GameStartRaisesTheReachCapsOnce()
        {
            // The game called FixXNACaps when it was made; read the Reach instance as ReachHack does.
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Microsoft.Xna.Framework.Graphics.dll"));
            Type type = assembly.GetType("Microsoft.Xna.Framework.Graphics.ProfileCapabilities");
            object reach = type.GetMethod("GetInstance", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { GraphicsProfile.Reach });

            Assert.True((bool)Field(reach, "SeparateAlphaBlend"));
            // Field returns a boxed value, so each expected int is compared through Equals and the
            // field must hold an int of that value.
            Assert.Equal(4, Field(reach, "MaxRenderTargets"));
            Assert.Equal(4, Field(reach, "MaxVertexSamplers"));
            Assert.Equal(4096, Field(reach, "MaxTextureSize"));
            Assert.Equal(4096, Field(reach, "MaxCubeSize"));
            List<SurfaceFormat> formats = (List<SurfaceFormat>)Field(reach, "ValidTextureFormats");
            SurfaceFormat[] added =
            {
                SurfaceFormat.Alpha8, SurfaceFormat.Rgba1010102, SurfaceFormat.Rg32, SurfaceFormat.Rgba64,
                SurfaceFormat.Single, SurfaceFormat.Vector2, SurfaceFormat.Vector4, SurfaceFormat.HalfSingle,
                SurfaceFormat.HalfVector2, SurfaceFormat.HalfVector4,
            };
            foreach (SurfaceFormat format in added)
            {
                // Once each: a second FixXNACaps would add them again.
                Assert.Single(formats, format);
            }
        }

        /// <summary>
        /// MonoGame keeps a category's volume internal, in a one-element array.
        /// </summary>
        private static float CategoryVolume(SoundManager sounds, string name)
        {
            AudioCategory category = sounds.AudioEngine.GetCategory(name);
            FieldInfo volume = typeof(AudioCategory).GetField("_volume", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((float[])volume.GetValue(category))[0];
        }

        private static object Field(object target, string name)
        {
            // Searches the object's runtime type among its non-public instance fields. If no field
            // has that name, GetField returns null and the GetValue call throws.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }
    }
}
