/*
 * Wraps the create and destroy functions exported by libSystemAudioTap.dylib through
 * source-generated LibraryImport bindings.
 */
using System.Runtime.InteropServices;

namespace AlbeMex.Utils;

public static partial class SystemAudioHelpers
{
    private const string LibSystemAudioTapDyLib = "libSystemAudioTap.dylib";

    [LibraryImport(LibSystemAudioTapDyLib)]
    private static partial void create();

    [LibraryImport(LibSystemAudioTapDyLib)]
    private static partial void destroy();


    public static void Create()
    {
        // Calls destroy before create, so each Create starts from a teardown.
        destroy();
        create();
    }

    public static void Destroy()
    {
        destroy();
    }
}
