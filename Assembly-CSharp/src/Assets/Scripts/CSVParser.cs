using System.Collections.Generic;
using System.Text;

namespace Assets.Scripts
{
	/// <summary>
	/// Reads comma-separated text whose first line names the columns: one node a row, holding each
	/// column's value under its name. Quoted values may hold commas and doubled quotes; blank lines
	/// are skipped.
	/// </summary>
	public static class CSVParser
	{
		public static List<EvvolorNode> LoadCSV(string text)
		{
			List<EvvolorNode> rows = new List<EvvolorNode>();
			string[] lines = text.Replace("\r", string.Empty).Split('\n');
			List<string> header = null;
			foreach (string line in lines)
			{
				if (line.Trim().Length == 0)
				{
					continue;
				}
				List<string> values = SplitLine(line);
				if (header == null)
				{
					header = values;
					continue;
				}
				EvvolorNode row = new EvvolorNode();
				row.SetValue(new Dictionary<string, EvvolorNode>());
				for (int i = 0; i < header.Count && i < values.Count; i++)
				{
					row[header[i].Trim()].SetValue(values[i].Trim());
				}
				rows.Add(row);
			}
			return rows;
		}

		private static List<string> SplitLine(string line)
		{
			List<string> values = new List<string>();
			StringBuilder current = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (c == '"')
				{
					if (quoted && i + 1 < line.Length && line[i + 1] == '"')
					{
						current.Append('"');
						i++;
					}
					else
					{
						quoted = !quoted;
					}
				}
				else if (c == ',' && !quoted)
				{
					values.Add(current.ToString());
					current.Length = 0;
				}
				else
				{
					current.Append(c);
				}
			}
			values.Add(current.ToString());
			return values;
		}
	}
}
