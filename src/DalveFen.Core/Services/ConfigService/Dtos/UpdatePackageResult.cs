/*
 * Outcome of an update: the file path, its version and an error code.
 */
using System;

namespace DalveFen.Core.Services.ConfigService.Dtos
{
    public class UpdatePackageResult
    {
        public string FilePath { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Reports Invalid unless something sets Error.
        /// </summary>
        public UpdatePackageError Error { get; set; } = UpdatePackageError.Invalid;
    }
}
