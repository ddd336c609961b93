// Stands in for Mono.Android's Android.Runtime and Java.Interop attributes, plus the stand-in's own
// hooks: where the "device" keeps its data, where assets and layouts are read from, and how resource
// ids map to resource names (read from the app's generated Resource class, as Android reads its
// resource table).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership { DoNotTransfer = 0 }

    /// <summary>Maps resource ids to entry names and back, e.g. Resource.Layout.dialog_codelock to
    /// "dialog_codelock"; IdOf is asked for the names in android:id="@+id/NAME" (View.NoId if there
    /// is none). By default both read the constants of the app's generated class named Resource (the
    /// one with nested Layout and Id classes) in the loaded assemblies.</summary>
    public static class ResourceIdMap
    {
        static readonly Lazy<(Dictionary<int, string> Names, Dictionary<string, int> Ids)> Table = new(ReadResourceClass);

        public static Func<int, string> Resolve { get; set; } = id => Table.Value.Names.TryGetValue(id, out var name) ? name : null;
        public static Func<string, int> IdOf { get; set; } = name => Table.Value.Ids.TryGetValue(name, out var id) ? id : Android.Views.View.NoId;

        static (Dictionary<int, string>, Dictionary<string, int>) ReadResourceClass()
        {
            var resource = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
                .FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null && t.GetNestedType("Id") != null)
                ?? throw new InvalidOperationException("No generated Resource class with Layout and Id is loaded.");
            static IEnumerable<FieldInfo> Constants(Type type) =>
                type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int));
            var names = new Dictionary<int, string>();
            foreach (var field in resource.GetNestedTypes().SelectMany(Constants))
                names.TryAdd((int)field.GetRawConstantValue(), field.Name.TrimStart('@'));
            return (names, Constants(resource.GetNestedType("Id")).ToDictionary(f => f.Name.TrimStart('@'), f => (int)f.GetRawConstantValue()));
        }
    }

    /// <summary>The folders the stand-in device uses. DataDir (DM_DATA_DIR, default a folder under the
    /// temp dir) keeps settings, secure storage and preferences from one start to the next; AssetsDir
    /// (DM_ASSETS_DIR) and ResourcesDir (DM_RESOURCES_DIR) default to 001_DeltaMasterAndroid/Assets and
    /// /Resources, found from the current directory upward.</summary>
    public static class DeviceStorage
    {
        static string _dataDir, _assetsDir, _resourcesDir;

        public static string DataDir
        {
            get => _dataDir ??= Environment.GetEnvironmentVariable("DM_DATA_DIR") is { Length: > 0 } dir
                ? dir : Path.Combine(Path.GetTempPath(), "DeltaMasterAndroid");
            set => _dataDir = value;
        }

        public static string AssetsDir
        {
            get => _assetsDir ??= Environment.GetEnvironmentVariable("DM_ASSETS_DIR") is { Length: > 0 } dir ? dir : FindUpward("Assets");
            set => _assetsDir = value;
        }

        public static string ResourcesDir
        {
            get => _resourcesDir ??= Environment.GetEnvironmentVariable("DM_RESOURCES_DIR") is { Length: > 0 } dir ? dir : FindUpward("Resources");
            set => _resourcesDir = value;
        }

        static string FindUpward(string folder)
        {
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "001_DeltaMasterAndroid", folder);
                if (Directory.Exists(candidate))
                    return candidate;
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "001_DeltaMasterAndroid", folder);
        }
    }

    /// <summary>String values kept in a JSON file under DeviceStorage.DataDir.</summary>
    internal sealed class KeyValueFile
    {
        readonly string _name;
        readonly object _lock = new object();

        public KeyValueFile(string name) { _name = name; }

        string FilePath => Path.Combine(DeviceStorage.DataDir, _name);

        Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new()
            : new();

        public string Get(string key)
        {
            lock (_lock)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        public bool Update(Func<Dictionary<string, string>, bool> change)
        {
            lock (_lock)
            {
                var values = Load();
                if (!change(values))
                    return false;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return true;
            }
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
    }
}
