/*
 * Row counts for one sheet: the configured count, the count actually found, and configured minus
 * actual.
 */
namespace Beldevo.Year_2020_Rep.JTableLib.jsdr

{
	public class JSDRLineModel

	{

		public string SheetName { get; set; }

		public int ConfigLineNum { get; set; }

		public int ActualLineNum { get; set; }

		public int DifferLineNum { get; set; }



	}

}
