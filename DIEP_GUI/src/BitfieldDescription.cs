/*
 * Holds the placement and display values of one bitfield entry: a row, a start column, a column
 * span, content text and a border thickness kept as a string. All five are set once by the
 * constructor and are exposed only through getters, so an instance never changes after it is
 * built.
 */
using System.Windows;
using System.Windows.Controls;

namespace DIEP_GUI
{
    public class BitfieldDescription
    {
        private int row;
        private int startColumn;
        private int columnSpan;
        private string content;
        private string borderThickness;

        public BitfieldDescription(int row, int startColumn, int columnSpan, string content, string borderThickness)
        {
            this.row = row;
            this.startColumn = startColumn;
            this.columnSpan = columnSpan;
            this.content = content;
            this.borderThickness = borderThickness;
        }

        public int Row
        {
            get { return this.row; }
        }

        public int StartColumn
        {
            get { return this.startColumn; }
        }

        public int ColumnSpan
        {
            get { return this.columnSpan; }
        }

        public string Content
        {
            get { return this.content; }
        }

        public string BorderThickness
        {
            get { return this.borderThickness; }
        }
    }
}
