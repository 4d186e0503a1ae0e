/*
 * Four drawing directions with fixed integer values zero to three.
 */
namespace BeamEC2.WPF.Controls.Skia
{
    public enum DrawingDirection
    {
		Up = 0,
		Down = 1,
		Left = 2,
		Right = 3,
	}
}
