namespace DalveFen.Infrastructure.Audio
{
    public interface IAudioAdapter
    {
        event Action<int> OnPlaybackFinished;
        List<string> GetAudioFiles();
        Task<bool> Play(string fileName, int id, int volume);
        Task<bool> Stop();
    }
}
