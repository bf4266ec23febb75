using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

#if !XBOX && !NETFX_CORE && !WINDOWS_PHONE
using Microsoft.Xna.Framework.Input;
#endif

namespace ProjectB
{
    public class Camera
    {
        private Matrix m_projection;
        private Matrix m_view;
        private Vector3[] m_eye = new Vector3[3]
        { Vector3.Zero, Vector3.Zero, Vector3.Zero };
        private BoundingFrustum m_boundingFrustum;

        //Viewport
        private ViewportPosition m_viewportPosition = new ViewportPosition();

        //Orientation
        private Spatial m_spatial;

        //Lens
        private float m_fov = (float)(Math.PI / 2); //90 Degree
        private float m_screenAspect = (16.0f / 9.0f);
        private float m_near = 0.1f;
        private float m_far = 750.0f;
        private Vector3 m_direction = Vector3.Zero;

        //Orthographic
        private bool m_ortho = false;
        private float m_orthoHeight = 10.0f;

        //Automatic Caching
        private bool m_dirtyProjection;
        private bool m_dirtyView;
        private bool m_dirtyFrustum; 

        /// <summary>
        /// Contructs a new camera instance.
        /// </summary>
        public Camera()
        {
            m_dirtyProjection = true;
            m_dirtyView = true;
            m_dirtyFrustum = true;
            m_boundingFrustum = new BoundingFrustum(Matrix.Identity);
            m_spatial = new Spatial();
        }

        public ViewportPosition Viewport
        {
            get { return m_viewportPosition; }
            set
            {
                m_dirtyProjection = true;
                m_dirtyFrustum = true;
                m_viewportPosition = value;
            }
        }

        public void SetFOV(float fov)
        {
            m_fov = ((float)Math.PI / 180.0f) * fov;
            m_dirtyProjection = true;
            m_dirtyFrustum = true;
        }

        public float FOV
        {
            get 
            {
                return m_fov;
            }

            set 
            {
                m_fov = value;
                m_dirtyProjection = true;
                m_dirtyFrustum = true;
            }
        }

        public float AspectRatio
        {
            get
            {
                return m_screenAspect;
            }

            set
            {
                if(m_screenAspect != value)
                {
                    m_dirtyProjection = true;
                    m_dirtyFrustum = true;
                }

                m_screenAspect = value;
            }
        }

        public void SetDepth(float near, float far)
        {
            m_near = near;
            m_far = far;
            m_dirtyProjection = true;
            m_dirtyFrustum = true;
        }

        public float Far
        {
            get
            {
                return m_far;
            }

            set
            {
                m_far = value;
                m_dirtyProjection = true;
                m_dirtyFrustum = true;
            }
        }

        public float Near
        {
            get
            {
                return m_near;
            }

            set
            {
                m_near = value;
                m_dirtyProjection = true;
                m_dirtyFrustum = true;
            }
        }

        public bool Orthographic
        {
            get {
                return m_ortho;
            }

            set
            {
                m_ortho = value;
                m_dirtyProjection = true;
                m_dirtyFrustum = true;
            }
        }

        public float OrthographicHeight
        {
            get
            {
                return m_orthoHeight;
            }

            set
            {
                m_dirtyProjection = true;
                m_dirtyFrustum = true;
                m_orthoHeight = value;
            }
        }

        public Spatial Spatial
        {
            get
            {
                return m_spatial;
            }
        }

        public Vector3 Position
        {
            get
            {
                return m_spatial.Local.Position;
            }

            set
            {
                m_dirtyView = true;
                m_dirtyFrustum = true;
                m_spatial.Position = value;
            }
        }

        public Vector3 Direction
        {
            get
            {
                return m_direction;
            }
        }

        public void LookAt(Vector3 focusPosition, Vector3 up)
        {
            m_view = Matrix.CreateLookAt(m_spatial.Local.Position, focusPosition, up);

            Vector3 direction = focusPosition - m_spatial.Local.Position;
            MathUtil.Normalize(ref direction);
            m_direction = direction;

            m_eye[0] = m_spatial.Local.Position;
            m_eye[1] = m_direction;
            m_eye[2] = up;

            //Keep the rotation, so a later move recalculates this view
            m_spatial.Rotation = Quaternion.CreateFromRotationMatrix(Matrix.Invert(m_view));

            m_dirtyView = false;
            m_dirtyFrustum = true;
        }

        //Calculated Properties
        public Matrix Projection
        {
            get
            {
                if(m_dirtyProjection == true)
                {
                    RecalculateProjection();
                }

                return m_projection;
            }
        }

        public Matrix View
        {
            get
            {
                if (m_dirtyView == true)
                {
                    RecalculateView();
                }

                return m_view;
            }
        }

        public Vector3[] Eye
        {
            get
            {
                if (m_dirtyView == true)
                {
                    RecalculateView();
                }

                return m_eye;
            }
        }

        public void RecalculateView()
        {
            m_eye[0] = m_spatial.World.Matrix.Translation;
            m_eye[1] = m_spatial.World.Matrix.Forward;
            m_eye[2] = m_spatial.World.Matrix.Up;

            m_view = Matrix.Invert(m_spatial.World.Matrix);

            m_dirtyView = false;
        }

        public void RecalculateProjection()
        {
            if (m_ortho == true)
            {
                m_projection = Matrix.CreateOrthographic(
                        m_screenAspect * m_viewportPosition.AspectRatio * m_orthoHeight,
                        m_orthoHeight,
                        m_near,
                        m_far);
            }
            else
            {
                m_projection = Matrix.CreatePerspectiveFieldOfView(m_fov, m_screenAspect * m_viewportPosition.AspectRatio, m_near, m_far);
            }

            m_dirtyProjection = false;
        }

        public void SetMatrix(Matrix view, Matrix projection)
        {
            m_view = view;
            m_projection = projection;

            view = Matrix.Invert(view);

            //Set eye vectors
            m_eye[0] = view.Translation;
            m_spatial.Position = view.Translation;

            m_direction = view.Forward;
            m_eye[1] = view.Forward;

            m_eye[2] = view.Up;

            //Calculate rotation
            m_spatial.Rotation = MathUtil.CreateRotation(ref m_direction, view.Up);

            //Update clip data
            m_boundingFrustum.Matrix = m_view * m_projection;

            m_dirtyView = false;
            m_dirtyProjection = false;
            m_dirtyFrustum = false;
        }

        public BoundingFrustum BoundingFrustum
        {
            get
            {
                if(m_dirtyFrustum == true)
                {
                    m_boundingFrustum.Matrix = View * Projection;
                    m_dirtyFrustum = false;
                }

                return m_boundingFrustum;
            }
        }
    }
}
