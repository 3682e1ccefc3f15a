/*
 * Holds the rows of text for a character LCD and fits them to its width by optional centring,
 * padding with spaces and cutting to the column count.
 */
namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public class LcdText
    {
        public string[] Rows;
        private readonly int _columnCount;
        private readonly int _rowCount;
        private readonly string _rowClearText = "                ";
        #region Ctor
        private LcdText()
        {

        }

        public LcdText(int numberOfColumns, int numberOfRows)
        {
            _columnCount = numberOfColumns;
            _rowCount = numberOfRows;
            Rows = new string[_rowCount];
            // Replaces the 16-space field default so padding matches the actual width.
            _rowClearText = new string(' ', numberOfColumns);
        }

        #endregion
        #region Public methods

        /// <summary>
        /// With centring on, null rows become empty and then all spaces; with it off, null rows
        /// stay null. Example with 16 columns: "Hello" gets (16-5)/2 = 5 leading spaces and ends
        /// exactly 16 characters long.
        /// </summary>
        public void FitToDisplay(bool isMiddleAlign = true)
        {
            for (var i = 0; i < _rowCount; i++)
            {
                if (isMiddleAlign) Rows[i] = MiddleAlignText(Rows[i], _columnCount);
                if (Rows[i] != null) Rows[i] += _rowClearText;
                var len = Rows[i]?.Length;
                if (len > _columnCount)
                    Rows[i] = Rows[i].Substring(0, _columnCount);
            }

        }

        private string MiddleAlignText(string text, int width)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var padAmount = (width - text.Length) / 2;
            return text.PadLeft(padAmount + text.Length).PadRight(width);
        }
        #endregion
    }
}
