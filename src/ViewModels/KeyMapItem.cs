/*
 * Holds a fixed 4 by 26 integer grid; out-of-range indices throw.
 */
namespace FireBird_Config_Tool.ViewModels
{
	public class KeyMapItem
	{
		private readonly int[,] _buttons = new int[4, 26];
		public int this[int c, int r]
		{
			get => _buttons[c, r];
			set => _buttons[c, r] = value;
		}
	}
}
