/*
 * Raises the capability limits that XNA enforces for the Reach graphics profile by editing the
 * library's internal profile object through reflection. FixXNACaps loads the graphics assembly and
 * asks its non-public ProfileCapabilities.GetInstance for the Reach instance. It then passes that
 * object to one helper per capability. Each helper looks up a non-public field by name and either
 * overwrites it or, for texture formats, appends to the stored list in place.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace ProjectB
    {
    /// <summary>
    /// This changes some of the caps on the reach profile so that 
    /// it'll act a lot more like the hidef profile.
    /// </summary>
    /// <remarks>
    /// The reach profile doesn't support separate alpha blending, 
    /// Some forms of 2DArray texturing, and MultiFrustum culling. 
    /// But all it really takes is a little hacking of the CLR to 
    /// say that it does. Since my development system is a GeForce 
    /// 480GTX, I figured I'd do a little R&D on this. Hooray for 
    /// reflection!
    /// </remarks>
    public struct ReachHack
        {
        public static void FixXNACaps()
            {
            // The relative path is resolved against the process's current directory.
            Assembly assembly = Assembly.LoadFrom(

              @"Microsoft.Xna.Framework.Graphics.dll");

            Type profileReachType = assembly.GetType(

              "Microsoft.Xna.Framework.Graphics.ProfileCapabilities");

            // Both Static and Instance flags are passed so the non-public method is found either
            // way.
            MethodInfo miGetInstance = profileReachType.GetMethod(

              "GetInstance",
            
              BindingFlags.NonPublic | BindingFlags.Static | 
              
              BindingFlags.Instance );

            // For a static method the target argument is ignored; the Reach argument selects which
            // profile's capabilities come back.
            object objProfileReach = 

              miGetInstance.Invoke(profileReachType, 
              
              new object[] { GraphicsProfile.Reach } );

            //
            // Fix up the graphics profile caps
            //
            FixSeparateAlphaBlend(objProfileReach);
            // Each helper writes a different field, so their order does not matter; if a named
            // field is absent, GetField returns null and the following SetValue or GetValue call
            // throws.
            FixMaxRenderTargets(objProfileReach);
            FixMaxVertexSamplers(objProfileReach);
            FixValidTextureFormats(objProfileReach);
            FixMaxTextureSize(objProfileReach);
            FixMaxCubeSize(objProfileReach);
            }

        internal static void FixSeparateAlphaBlend(object objProfileReach)
            {
            FieldInfo fiSeparateAlphaBlend = 

                objProfileReach.GetType().GetField("SeparateAlphaBlend",
                BindingFlags.NonPublic | BindingFlags.Instance);

            fiSeparateAlphaBlend.SetValue(objProfileReach, true);
            }

        internal static void FixMaxRenderTargets(object objProfileReach)
            {
            FieldInfo fiMaxRenderTargets = 

                objProfileReach.GetType().GetField("MaxRenderTargets",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // Allows up to 4 simultaneous render targets.
            fiMaxRenderTargets.SetValue(objProfileReach, 4);
            }

        internal static void FixMaxTextureSize(object objProfileReach)
            {
            FieldInfo fiMaxTextureSize = 

                objProfileReach.GetType().GetField("MaxTextureSize",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // Allows textures up to 4096 on a side.
            fiMaxTextureSize.SetValue(objProfileReach, 4096);
            }

        internal static void FixMaxCubeSize(object objProfileReach)
            {
            FieldInfo fiMaxCubeSize = 

                objProfileReach.GetType().GetField("MaxCubeSize",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // Allows cube map faces up to 4096 on a side.
            fiMaxCubeSize.SetValue(objProfileReach, 4096);
            }

        internal static void FixMaxVertexSamplers(object objProfileReach)
            {
            FieldInfo fiMaxVertexSamplers = 

                objProfileReach.GetType().GetField("MaxVertexSamplers",
                BindingFlags.NonPublic | BindingFlags.Instance);
            
            // Allows 4 texture samplers in vertex shaders.
            fiMaxVertexSamplers.SetValue(objProfileReach, 4);
            }
        
        internal static void FixValidTextureFormats(object objProfileReach)
            {
            FieldInfo fiValidTextureFormats = 

                objProfileReach.GetType().GetField("ValidTextureFormats",
                BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);

            // The list is changed in place, so no SetValue is needed; calling FixXNACaps again
            // appends the same formats a second time as duplicates.
            List<SurfaceFormat> listValidTextureFormats =

                (List<SurfaceFormat>) 
                
                fiValidTextureFormats.GetValue(objProfileReach);

            listValidTextureFormats.Add(SurfaceFormat.Alpha8);
            listValidTextureFormats.Add(SurfaceFormat.Rgba1010102);
            listValidTextureFormats.Add(SurfaceFormat.Rg32);
            listValidTextureFormats.Add(SurfaceFormat.Rgba64);
            listValidTextureFormats.Add(SurfaceFormat.Single);
            listValidTextureFormats.Add(SurfaceFormat.Vector2);
            listValidTextureFormats.Add(SurfaceFormat.Vector4);
            listValidTextureFormats.Add(SurfaceFormat.HalfSingle);
            listValidTextureFormats.Add(SurfaceFormat.HalfVector2);
            listValidTextureFormats.Add(SurfaceFormat.HalfVector4);
            }
        }
    }
