/*
 * Records an uploaded file: its type id, save directory and name, original filename, the form
 * field it came from, and its size.
 */
namespace DalveFen.Core.Services.ConfigService.Dtos
{
    public class UploadedFileInfo
    {
        public int Id { get; set; }
        public int TypeId { get; set; }
        public string SaveDirectory { get; set; }
        public string SaveFilename { get; set; }
        public string OriginalFilename { get; set; }
        public string FormFieldName { get; set; }
        public long Size { get; set; }
    }
}
