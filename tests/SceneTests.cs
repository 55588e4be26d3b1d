/*
 * Builds a scene with one blue species of radius 0.5 and one item at (1, 2, 3), then renders and
 * disposes it; xUnit passes the test when no exception escapes.
 */
using System;
using SlimDX;
using Xunit;

namespace View3DStructures.Tests
{
    public class SceneTests
    {
        [Fact]
        public void SceneRendersAsTheMainWindowStartsIt()
        {
            // the effect files lie beside the program
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Scene scene = new Scene();
            scene.LoadScene();
            scene.Options.ShowCoordinates = true;
            scene.Species.Add(new Species() { Color = new Color4(0f, 0f, 1f), Radius = 0.5f });
            scene.Items.Add(new SceneDataItem() { X = 1, Y = 2, Z = 3, species = 0 });

            // IntPtr.Zero passes no window handle to the render call.
            scene.RenderD3D(IntPtr.Zero);
            scene.Dispose();
        }
    }
}
