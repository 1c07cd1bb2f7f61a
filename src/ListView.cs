/*
 * A window filled by one DataGrid; LoadXmlData parses an XML string into a new DataSet, binds it
 * to the grid and sets the title.
 */
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace ListWatch
{
	/// <summary>显示DataSet所有表的窗口</summary>
	internal class ListView : Form
	{
		DataGrid _grid = new DataGrid();

		public ListView()
		{
			_grid.Dock = DockStyle.Fill;
			Controls.Add(_grid);
		}

		/// <summary>以表达式为标题，读入XML中的DataSet并显示</summary>
		public void LoadXmlData(string title, string xml)
		{
			DataSet dataSet = new DataSet();
			dataSet.ReadXml(new StringReader(xml));
			Text = title;
			_grid.DataSource = dataSet;
		}
	}
}
