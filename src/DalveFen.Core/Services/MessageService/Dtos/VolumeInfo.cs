/*
 * One volume entry carried by BrivazoVolumeChanged and OpVolumeChanged. Apart from TypeId every
 * field is nullable, so an entry may leave any of them out.
 */
namespace DalveFen.Core.Services.MessageService.Dtos
{
    public class VolumeInfo
    {
        public int? OpId { get; set; }
        public int? OpResourceId { get; set; }
        public int? BrivazoId { get; set; }
        public VolumeType TypeId { get; set; }
        public int? Level { get; set; }
        public bool? IsMuted { get; set; }
        public VolumeReason? Reason { get; set; }
    }
}
