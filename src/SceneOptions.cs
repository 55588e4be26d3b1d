namespace View3DStructures
{
    /// <summary>
    /// Stores Options for rendering the Structure/Scene
    /// </summary>
    public class SceneOptions
    {
        /// <summary>
        /// Defines the Position of the Camera
        /// </summary>
        public double[] CamPos;
        
        /// <summary>
        /// Defines the Look position
        /// </summary>
        public double[] LookVec;
        
        /// <summary>
        /// Controls how detailed the graphics output is: Value 0-6
        /// </summary>
        public int LevelOfDetail;
        
        /// <summary>
        /// Defines the Far Clipping plane distance
        /// </summary>
        public double FarClipping;
        
        /// <summary>
        /// Selects graphics quality: 0=low, 1=medium, 2=high with centered particle, border cells alpha off, 3=high with centered particle border cells alpha on, 4=high with all scaled, borders cells alpha on
        /// </summary>
        public int RenderQualityLevel;
        
        /// <summary>
        /// Background color of rendering
        /// </summary>
        public SlimDX.Color4 Background;

        /// <summary>
        /// Show coordinates surface
        /// </summary>
        public bool ShowCoordinates;

        /// <summary>
        /// Specifies whether to render with Orthogonal Projection
        /// </summary>
        public bool IsOrthogonalProjection;

        /// <summary>
        /// Shader quality, 0 = low
        /// </summary>
        public int ShaderQualityLevel;

        /// <summary>
        /// Simple Constructor
        /// </summary>
        public SceneOptions()
        {
            // Both vectors hold x, y and z and start at the origin. Every other field keeps its
            // type default, so RenderQualityLevel and ShaderQualityLevel start at 0 (low),
            // LevelOfDetail and FarClipping at 0, and ShowCoordinates and IsOrthogonalProjection
            // false until the caller sets them.
            CamPos = new double[3];
            LookVec = new double[3];
        }
    }
}
