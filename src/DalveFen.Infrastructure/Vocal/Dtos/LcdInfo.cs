/*
 * LCD setup options, defaulting to 2 rows by 16 columns, hidden cursor, default orientation and
 * not initialized.
 */
namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public class LcdInfo
    {
        #region Ctor
        #endregion
        #region Properties
        public bool IsInitialized { get; set; }
        public LcdOrientationType OrientationType { get; set; } = LcdOrientationType.Default;
        public LcdCursorType CursorType { get; set; } = LcdCursorType.Hidden;
        public int NumberOfRows { get; set; } = 2;
        public int NumberOfColumns { get; set; } = 16;

        #endregion
    }
}
