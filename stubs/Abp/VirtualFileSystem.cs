// Stand-in for ABP's Volo.Abp.VirtualFileSystem package (not served here): only the members that
// EvviRel.WhatsApp.Core calls, written from those calls.
using System.Collections.Generic;
using Microsoft.Extensions.FileProviders;
using Volo.Abp.Modularity;

namespace Volo.Abp.VirtualFileSystem;

public class AbpVirtualFileSystemModule : AbpModule
{
}

public class AbpVirtualFileSystemOptions
{
    public VirtualFileSetList FileSets { get; } = new();
}

/// <summary>
/// The file providers that make up the virtual file system, searched in order.
/// </summary>
public class VirtualFileSetList : List<IFileProvider>
{
    /// <summary>
    /// Adds the embedded files of T's assembly, by the paths of its embedded files manifest.
    /// </summary>
    public void AddEmbedded<T>()
    {
        Add(new ManifestEmbeddedFileProvider(typeof(T).Assembly));
    }

    public IFileInfo? FindFile(string path)
    {
        foreach (var fileSet in this)
        {
            var file = fileSet.GetFileInfo(path);
            if (file.Exists)
            {
                return file;
            }
        }

        return null;
    }
}
