// Stand-in for the SkiaSharpFormsDemos sample classes (not served): only what this app's code names.
namespace SkiaSharpFormsDemos.Transforms
{
    public class TouchManipulationBitmap
    {
    }
}
