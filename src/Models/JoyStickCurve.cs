/*
 * Stores two points as four public, mutable integer fields, which the constructor sets in the
 * order given.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Colors = System.Windows.Media.Colors;
using Livet;
using Livet.Commands;
using Livet.EventListeners;
using Livet.Messaging;
using Livet.Messaging.IO;
using FireBird_Config_Tool.Models;
using System.Text.Json;

namespace FireBird_Config_Tool.Models
{
	public class JoyStickCurve
	{
		public int P1x;
		public int P1y;
		/// <summary>
		/// The only constructor assigns P2x and P2y, so these defaults of 100 are always replaced.
		/// </summary>
		public int P2x = 100;
		public int P2y = 100;
		public JoyStickCurve(int p1x, int p1y, int p2x, int p2y)
		{
			P1x = p1x;
			P1y = p1y;
			P2x = p2x;
			P2y = p2y;
		}
	}
}
