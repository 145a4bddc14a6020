/*
 * Starts the Windows Forms application on MainForm and turns product ids into display names,
 * falling back to the number itself.
 */
using System;
using System.Windows.Forms;

namespace ALNORIA
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}


	/// <summary>
	/// Separate class for ALNORIA product information (e.g. product names).
	/// </summary>
	public static class Products
	{
		public static string GetProductName(uint productId, bool detailed = false)
		{
			switch (productId)
			{
				case 284410u:
					return "ALNORIA Motor Control Module";

				// Any other id returns its decimal text, so 42 gives "42".
				default:
					return productId.ToString();
			}
		}
	}
}
