/*
 * Holds an alert's playback settings (volume, initial delay, repeat count and repeat spacing in
 * milliseconds) and the uploaded sound file it uses.
 */
namespace DalveFen.Core.Services.ConfigService.Dtos
{
    public class AlertInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Volume { get; set; }
        public int InitialDelayInMs { get; set; }
        public int RepeatCount { get; set; }
        public int RepeatDelayInMs { get; set; }
        /// <summary>
        /// The file is held twice, as UploadedFileId and as the nested UploadedFile, and nothing
        /// here keeps the two in step.
        /// </summary>
        public int UploadedFileId { get; set; }

        public UploadedFileInfo UploadedFile { get; set; }
    }
}
