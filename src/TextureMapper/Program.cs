using System;
using System.Windows.Forms;

namespace TextureMapper
{
	/// <summary>
	/// Starts the program with its one window.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}
	}
}
