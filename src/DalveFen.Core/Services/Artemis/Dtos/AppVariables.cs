/*
 * Persisted values that let restart tracking survive process exits.
 */
namespace DalveFen.Core.Services.Artemis.Dtos
{
    public class AppVariables
    {
         public bool IsResetting { get; set; }
         public int RestartCount { get; set; } = 0;
    }
}
