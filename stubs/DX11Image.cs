// Plain stand-in for DX11Image, the bridge that shows the Direct3D 11 frames of the scene in WPF.
// It shows no picture: RequestRender only runs the scene's render code through OnRender.
using System;
using System.Windows.Interop;

namespace View3DStructures
{
    public class DX11Image : D3DImage, IDisposable
    {
        /// <summary>
        /// Window that owns the image
        /// </summary>
        public IntPtr HWNDOwner { get; set; }

        /// <summary>
        /// Direct3D 11 device of the scene
        /// </summary>
        public IntPtr DX11Device { get; set; }

        /// <summary>
        /// Renders a frame into the shared surface it is given
        /// </summary>
        public Action<IntPtr> OnRender { get; set; }

        /// <summary>
        /// The stand-in holds no surface to size.
        /// </summary>
        public void SetPixelSize(uint width, uint height)
        {
        }

        /// <summary>
        /// The stand-in has no shared surface, so the scene renders into none.
        /// </summary>
        public void RequestRender()
        {
            if (OnRender != null)
                OnRender(IntPtr.Zero);
        }

        public void Dispose()
        {
            OnRender = null;
        }
    }
}
