/*
 * Reads a comma-separated text file into a list of rows of string cells, and writes such a table
 * back to disk. ReadCSV gets its bytes through Root.Instance.LuaScript, so Root must be set up
 * first. WriteCSV writes straight to the file system. Cells are split and joined on bare commas,
 * with no quoting.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Text;

public class CSVHelper
{
    public static List<List<string>> ReadCSV(string fileName)
    {
        byte[] buffer = Root.Instance.LuaScript.ReadScriptFile(fileName);
        string content = Encoding.UTF8.GetString(buffer);

        List<List<string>> table = new List<List<string>>();
        // Both CRLF and LF line endings split lines, and empty entries are kept here; the column
        // check below removes them.
        string[] lineContents = content.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);

        int colCount = 0;

        for (int i = 0; i < lineContents.Length; i++)
        {
            List<string> oneLine = new List<string>();

            string[] colContent = lineContents[i].Split(',');

            if (i == 0)
            {
                colCount = colContent.Length;
            }

            for (int j = 0; j < colContent.Length; j++)
            {
                oneLine.Add(colContent[j]);
            }
            // The first line fixes the column count, and any line with a different count is
            // dropped. For "a,b\n1,2\n" the lines are "a,b", "1,2" and "". The last one yields one
            // cell, so only two rows come back.
            if (oneLine.Count == colCount)
            {
                table.Add(oneLine);
            }
        }
        return table;
    }

    public static void WriteCSV(List<List<string>> table, string filePath)
    {
        if (table == null || table.Count == 0 || string.IsNullOrEmpty(filePath))
        {
            return;
        }

        FileInfo f = new FileInfo(filePath);

        if (!f.Directory.Exists)

            f.Directory.Create();

        // FileMode.Create replaces any existing file, so the output holds only this table.
        using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        using (System.IO.StreamWriter writeText = new System.IO.StreamWriter(stream, System.Text.Encoding.UTF8))
        {
            for (int i = 0; i < table.Count; i++)
            {
                List<string> row = table[i];

                string rowContent = "";
                for (int j = 0; j < row.Count; j++)
                {
                    rowContent += row[j];
                    if (j < row.Count - 1)
                    {
                        rowContent += ",";
                    }
                }

                writeText.WriteLine(rowContent);

            }
        }
    }
}
