using DalveFen.Infrastructure.Vocal.Dtos;

namespace DalveFen.Core.Services.RecordingService;

public interface IRecordingService
{
    Task<bool> StartChannelRecording(RecordingChannelType channelType, int firstChannel, int channelCount = 0, int maxSampleCount = 0);
    Task<bool> StopChannelRecording(RecordingChannelType channelType);
}
