/*
 * Unpacks embedded library resources into a per-hash folder under the temp directory and resolves
 * assemblies from there. Only the first call to Attach does any work. It extracts the listed
 * resources while holding a named mutex, re-extracts any file whose SHA-1 differs from the table,
 * and loads the extracted DLLs with LoadLibrary. It then hooks AppDomain.AssemblyResolve, whose
 * handler reuses a loaded assembly with the same name and culture, else looks in the extracted
 * folder. Names it fails to find are remembered in a shared cache so that later requests return at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;


namespace Costura
{
    [ExcludeFromCodeCoverage]
    [DebuggerStepThrough]
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can be raised on several threads.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Holds names that could not be resolved from the extracted folder; a second request for
        /// one of them returns null immediately.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool SetDllDirectory(string lpPathName);

        [DllImport("kernel32.dll")]
        static extern uint SetErrorMode(uint uMode);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// A null culture maps to the empty string, so neutral assemblies compare equal.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var an = asm.GetName();

                // Matches by simple name and culture only, case-insensitively; version and public
                // key token are ignored, so any loaded version satisfies the request.
                if (string.Equals(an.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) 
                    && string.Equals(CultureToString(an.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return asm;
                }
            }

            return null;
        }

        static Assembly ReadFromDiskCache(string tempBasePath, AssemblyName requestedAssemblyName)
        {
            // For example, 'Dicom.Core' with culture 'de' becomes 'de.dicom.core', looked up as
            // tempBasePath\de.dicom.core.dll, then .exe, then the same two under the 32 or 64
            // subfolder. Lowercasing matches the lowercase file names ResourceNameToPath produces.
            var assemblyNameToCheck = requestedAssemblyName.Name.ToLowerInvariant();

            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyNameToCheck = requestedAssemblyName.CultureInfo.Name + "." + assemblyNameToCheck;
            }

            var processorArchitecture = IntPtr.Size == 8 ? "64" : "32";

            var path = Path.Combine(tempBasePath, assemblyNameToCheck + ".dll");
            if (File.Exists(path))
            {
                return Assembly.LoadFile(path);
            }

            path = Path.ChangeExtension(path, "exe");
            if (File.Exists(path))
            {
                return Assembly.LoadFile(path);
            }

            path = Path.Combine(Path.Combine(tempBasePath, processorArchitecture), assemblyNameToCheck + ".dll");
            if (File.Exists(path))
            {
                return Assembly.LoadFile(path);
            }

            path = Path.ChangeExtension(path, "exe");
            if (File.Exists(path))
            {
                return Assembly.LoadFile(path);
            }

            return null;
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                // Short-circuits names already known to be missing.
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }
            var requestedAssemblyName = new AssemblyName(e.Name);
            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            // tempBasePath is set in Attach before this handler is subscribed.
            var assembly = ReadFromDiskCache(tempBasePath, requestedAssemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }
                // Retargetable references get one more attempt through the normal Assembly.Load
                // path, after the name has been cached as missing.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {

                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        private static List<string> preloadList = new List<string>();

        private static List<string> preload32List = new List<string>();

        private static List<string> preload64List = new List<string>();

        /// <summary>
        /// Expected SHA-1 of each extracted file, keyed by resource name and written as 40
        /// uppercase hex digits in the format CalculateChecksum produces.
        /// </summary>
        private static Dictionary<string, string> checksums = new Dictionary<string, string>
            {
                    { "costura.costura.dll.compressed", "5954E332EC7732BA34C27E2D88D154D1919C1B07" },
                    { "costura.dicom.core.dll.compressed", "6805374C309D51D6831F1F0287286084D6ED535B" },
                    { "costura.dicom.core.pdb.compressed", "D57E3CC64FAFCD1F0C0B9C90BC2FC685A3370ED7" },
                    { "costura.dicom.native64.dll.compressed", "32B5BBF960201C05B9776FF74D51A03D8C9716DC" },
                    { "costura.imagetomultiframedicomconverter.core.dll.compressed", "322B734F9F430F7C274DBE0CC9C9D9BAA7CB2036" },
                    { "costura.imagetomultiframedicomconverter.core.pdb.compressed", "7883C56AF327B00B47365CD856AB00581AF7AABD" },
                };

        static AssemblyLoader()
        {
            preloadList.Add("costura.costura.dll.compressed");
            preloadList.Add("costura.dicom.core.dll.compressed");
            preloadList.Add("costura.dicom.core.pdb.compressed");
            preloadList.Add("costura.dicom.native64.dll.compressed");
            preloadList.Add("costura.imagetomultiframedicomconverter.core.dll.compressed");
            preloadList.Add("costura.imagetomultiframedicomconverter.core.pdb.compressed");
        }

        private static void CreateDirectory(string tempBasePath)
        {
            if (!Directory.Exists(tempBasePath))
            {
                Directory.CreateDirectory(tempBasePath);
            }
        }

        /// <summary>
        /// Maps a resource name to a relative file path. Dropping the 8-character 'costura.' prefix
        /// and the 11-character '.compressed' suffix turns 'costura.dicom.core.dll.compressed' into
        /// 'dicom.core.dll'. A prefix for the current architecture, such as the 10-character
        /// 'costura64.', instead places the file in the matching '64' or '32' subfolder.
        /// </summary>
        private static string ResourceNameToPath(string lib)
        {
            var processorArchitecture = IntPtr.Size == 8 ? "64" : "32";

            var assemblyWithProcessorArchitecture = "costura" + processorArchitecture + ".";
            var assemblyWithoutProcessorArchitecture = "costura.";

            var fileName = lib;
            if (lib.StartsWith(assemblyWithProcessorArchitecture))
            {
                fileName = Path.Combine(processorArchitecture, lib.Substring(10));
            }
            else if (lib.StartsWith(assemblyWithoutProcessorArchitecture))
            {
                fileName = lib.Substring(8);
            }
            if (fileName.EndsWith(".compressed"))
            {
                fileName = fileName.Substring(0, fileName.Length - 11);
            }

            return fileName;
        }

        private static string CalculateChecksum(string filename)
        {
            // Sharing read, write and delete lets the hash be computed while other processes hold
            // the file open.
            using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
            using (var bufferedStream = new BufferedStream(fileStream))
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                var hash = sha1.ComputeHash(bufferedStream);
                var sb = new StringBuilder(2 * hash.Length);
                foreach (var b in hash)
                {
                    // Two uppercase hex digits per byte turn a 20-byte SHA-1 into a 40-character
                    // string that can be compared with the checksums table.
                    sb.AppendFormat("{0:X2}", b);
                }
                return sb.ToString();
            }
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            // Copies in 81,920-byte chunks until Read returns 0 at the end of the stream.
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        private static Stream LoadStream(string fullName)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();

            // Resources ending in '.compressed' are deflate-decompressed fully into memory and
            // rewound so the caller reads from the start; other resources come back as the raw
            // manifest stream.
            if (fullName.EndsWith(".compressed"))
            {
                using (var arch = thisAssembly.GetManifestResourceStream(fullName))
                using (var gzip = new DeflateStream(arch, CompressionMode.Decompress))
                {
                    var ms = new MemoryStream();

                    CopyTo(gzip, ms);

                    ms.Position = 0;
                    return ms;
                }
            }

            return thisAssembly.GetManifestResourceStream(fullName);
        }

        private static void InternalPreloadUnmanagedLibraries(string tempBasePath, IList<string> libs, Dictionary<string, string> checksums)
        {
            string fileName;

            for (var index = 0; index < libs.Count; index++)
            {
                var lib = libs[index];

                fileName = ResourceNameToPath(lib);
                var path = Path.Combine(tempBasePath, fileName);
                // A file from an earlier run with a different hash is deleted so it is extracted
                // again; checksums must contain every name in libs, or the lookup throws.
                if (File.Exists(path) && CalculateChecksum(path) != checksums[lib])
                {
                    File.Delete(path);
                }

                if (File.Exists(path))
                {
                    continue;
                }
                using (var stm = LoadStream(lib))
                using (var outFile = File.OpenWrite(path))
                {
                    CopyTo(stm, outFile);
                }
            }

            // Adding the folder to the DLL search path lets dependencies of the loaded DLLs be
            // found there too.
            SetDllDirectory(tempBasePath);
            const uint FailCriticalErrorsNoGpFaultErrorBoxNoOpenFileErrorBox = 0x8003;
            // The error mode is changed only around the LoadLibrary calls and then restored, so
            // load failures do not raise system error dialogs.
            var oldErrorMode = SetErrorMode(FailCriticalErrorsNoGpFaultErrorBoxNoOpenFileErrorBox);

            for (var index = 0; index < libs.Count; index++)
            {
                var lib = libs[index];

                fileName = ResourceNameToPath(lib);
                var path = Path.Combine(tempBasePath, fileName);
                // Only .dll entries are loaded; .pdb files are extracted beside them but not
                // loaded.
                if (fileName.EndsWith(".dll"))
                {
                    LoadLibrary(path);
                }
            }

            SetErrorMode(oldErrorMode);
        }

        private static void PreloadUnmanagedLibraries(string hash, string tempBasePath, List<string> libs, Dictionary<string, string> checksums)
        {
            // The mutex name comes from the same hash as the folder, so processes sharing that
            // folder extract one at a time.
            string mutexId = string.Format("Costura{0}", hash);
            using (var mutex = new Mutex(false, mutexId))
            {
                var hasHandle = false;
                try
                {
                    try
                    {
                        // Waits up to 60 seconds. An abandoned mutex, left by a process that
                        // exited while holding it, still counts as acquired.
                        hasHandle = mutex.WaitOne(60000, false);
                        if (hasHandle == false)
                        {
                            throw new TimeoutException("Timeout waiting for exclusive access");
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        hasHandle = true;
                    }
                    var processorArchitecture = IntPtr.Size == 8 ? "64" : "32";
                    CreateDirectory(Path.Combine(tempBasePath, processorArchitecture));

                    InternalPreloadUnmanagedLibraries(tempBasePath, libs, checksums);
                }
                finally
                {
                    // Released only when it was acquired, because ReleaseMutex on an unowned mutex
                    // throws.
                    if (hasHandle)
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
        }

        static int isAttached;
        static string tempBasePath;

        public static void Attach()
        {
            // Exchange sets the flag and returns its previous value atomically, so only the first
            // caller proceeds.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            var hash = "4BD4DBF42E7CA8ACAD5EFA333751FF5A";

            // Files go under <temp>\Costura\<hash>, with architecture-specific files in its 32 or
            // 64 subfolder.
            tempBasePath = Path.Combine(Path.Combine(Path.GetTempPath(), "Costura"), hash);

            var processorArchitecture = IntPtr.Size == 8 ? "64" : "32";
            // The architecture-specific list goes first, so its files are extracted and loaded
            // before the shared ones.
            var prefer = processorArchitecture == "64" ? preload64List : preload32List;

            var libs = new List<string>();
            libs.AddRange(prefer);
            libs.AddRange(preloadList);

            PreloadUnmanagedLibraries(hash, tempBasePath, libs, checksums);

            // The resolver is subscribed only after extraction, so ReadFromDiskCache finds the
            // files in place.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
