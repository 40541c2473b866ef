/*
 * Copies resources embedded in an assembly, the entry assembly by default, into new files or into
 * a string, and lists their names. Each file method logs, rejects a missing assembly, opens the
 * resource stream by name and creates the target with CreateNew. It then copies the data and wraps
 * any failure in EmbeddedResourceExtractorException. ExtractToString and GetEnumerableResources do
 * not run the missing-assembly check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.Logging;
using SetupLanbero.Interfaces.EmbeddedResource;

namespace SetupLanbero.EmbeddedResources
{
    public class EmbeddedResourceExtractor : IEmbeddedResourceExtractor
    {
        private readonly ILogger _logger;
        private readonly Assembly _extractionAssembly;

        public EmbeddedResourceExtractor(ILogger logger, Assembly extractionAssembly = null)
        {
            // The logger is stored without a null check.
            _logger = logger;
            if (extractionAssembly.IsNull())
            {
                // GetEntryAssembly can return null. The null is kept, and it is reported only when
                // a file extraction is attempted.
                extractionAssembly = Assembly.GetEntryAssembly();
            }
            _extractionAssembly = extractionAssembly;
        }

        public void ExtractToFile(IEmbeddedResource resource, string filePath)
        {
            _logger.Info($"Extracting embedded resource: {resource.Name} to {filePath}");
            if (_extractionAssembly == null)
            {
                _logger.Error("Assembly.GetEntryAssembly failed - result is null");
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_UnableToGetEntryAssembly, "Unable to get entry assembly.");
            }

            try
            {
                // GetManifestResourceStream returns null for an unknown name. That throws before the
                // target file is created, and the generic catch below wraps it.
                using (var stream = _extractionAssembly.GetManifestResourceStream(resource.Name) ?? throw new FileNotFoundException($"No embedded resource {resource.Name}."))
                {
                    // CreateNew makes the call fail with an IOException, wrapped below, when the
                    // target already exists, so callers must remove earlier copies first; a failed
                    // copy can leave a partial file.
                    using (var fileStream = new FileStream(filePath, FileMode.CreateNew))
                    {
                        stream.CopyTo(fileStream);
                    }
                }
            }
            catch (UnauthorizedAccessException e)
            {
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed, $"No permission for resource: {resource.Name} to {filePath}.", e);
            }
            catch (Exception e)
            {
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed, $"Extracting embedded resource: {resource.Name} to {filePath} failed.", e);
            }
        }

        public async Task ExtractToFileAsync(IEmbeddedResource resource, string filePath)
        {
            _logger.Info($"Extracting embedded resource: {resource.Name} to {filePath}");
            if (_extractionAssembly == null)
            {
                _logger.Error("Assembly.GetEntryAssembly failed - result is null");
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_UnableToGetEntryAssembly, "Unable to get entry assembly.");
            }

            try
            {
                // A resource name that is not found fails the same way as in ExtractToFile. This
                // method has no separate permission branch, so every failure shares one message.
                using (var stream = _extractionAssembly.GetManifestResourceStream(resource.Name) ?? throw new FileNotFoundException($"No embedded resource {resource.Name}."))
                {
                    using (var fileStream = new FileStream(filePath, FileMode.CreateNew))
                    {
                        await stream.CopyToAsync(fileStream);
                    }
                }
            }
            catch (Exception e)
            {
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed, $"Extracting embedded resource: {resource.Name} to {filePath} failed.", e);
            }
        }

        public async Task<string> ExtractToString(string resourceName)
        {
            try
            {
                // Without a null check, an unknown name yields a null stream, and the StreamReader
                // constructor then throws ArgumentNullException, which is wrapped below.
                using (Stream stream = _extractionAssembly.GetManifestResourceStream(resourceName))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return await reader.ReadToEndAsync();
                    }
                }
            }
            catch (Exception e)
            {
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed, $"Extracting embedded resource: {resourceName} to string in memory failed.", e);
            }
        }

        /// <summary>
        /// This is an iterator, so GetManifestResourceNames runs only when the result is first
        /// enumerated, and any exception surfaces then, unwrapped.
        /// </summary>
        public IEnumerable<string> GetEnumerableResources()
        {
            var resourceList = _extractionAssembly.GetManifestResourceNames();
            foreach (var resource in resourceList)
            {
                yield return resource;
            }
        }
    }
}
