/*
 * Holds the Direct3D pipeline handles that Scene fills in InitD3D and LoadScene and uses in
 * RenderD3D, and releases them together on disposal.
 */
using System;
using SlimDX.Direct3D11;
using SlimDX.D3DCompiler;
using SlimDX.Windows;
using SlimDX;
using Buffer = SlimDX.Direct3D11.Buffer;
using Device = SlimDX.Direct3D11.Device;
using Resource = SlimDX.Direct3D11.Resource;


namespace View3DStructures
{
    partial class Scene
    {
        private DeviceContext context;
        private Buffer vertexBuffer, indexBuffer;
        private InputLayout vertexLayout;
        private EffectMatrixVariable transformWorldVariable;
        private EffectMatrixVariable transformViewVariable;
        private EffectMatrixVariable transformProjVariable;
        private EffectMatrixVariable transformWorldITVariable;
        private EffectVectorVariable diffuseColorVariable;
        private EffectVectorVariable camPosVariable;
        private Effect effect;
        private EffectTechnique effectTechnique;
        private EffectPass effectPass;

        /// <summary>
        /// Set by RenderD3D to the last shared surface pointer. It is stored as a raw IntPtr, so
        /// nothing here adds or releases a reference on it.
        /// </summary>
        private IntPtr m_pDX11SurfacePreviousNoRef;
		
        /// <summary>
        /// Reached through Dispose and DestroyD3D. safeDispose skips any member that was never
        /// created.
        /// </summary>
        private void disposeD3D()
        {
            safeDispose(device);
            safeDispose(context);
            safeDispose(vertexLayout);
            safeDispose(vertexBuffer);
            safeDispose(indexBuffer);
            safeDispose(effect);
            safeDispose(sampleRenderView);
            safeDispose(sampleDepthView);
        }
    }

}
