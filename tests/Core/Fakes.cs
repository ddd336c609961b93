using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross;
using MvvmCross.IoC;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Localization;
using Pelmerel.Mobile.Commons.Core.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using Xunit;
using CoreDataService = Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService;
using Storage = Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.LocalStorage;

namespace Tests.Core
{
    /// <summary>
    /// Test stand-in for an interface: records every call by member name and answers from the
    /// given function, or else with an empty value (a completed Task, null, zero or false).
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private Func<string, object[], object> _answer;

        public List<(string Member, object[] Args)> Calls { get; } = new List<(string Member, object[] Args)>();

        public static T Create(out Fake<T> fake, Func<string, object[], object> answer = null)
        {
            T proxy = DispatchProxy.Create<T, Fake<T>>();
            fake = (Fake<T>)(object)proxy;
            fake._answer = answer ?? ((member, args) => null);
            return proxy;
        }

        public IEnumerable<object[]> CallsTo(string member) => Calls.Where(c => c.Member == member).Select(c => c.Args);

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add((method.Name, args));
            return _answer(method.Name, args) ?? Empty(method.ReturnType);
        }

        private static object Empty(Type type)
        {
            if (type == typeof(Task))
                return Task.CompletedTask;
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// The server end of the data-service chain: lists each request and answers from Serve.
    /// </summary>
    public class BundleSource : IChainableDataService
    {
        public List<ID> Requests { get; } = new List<ID>();
        public Func<ID, IBundle> Serve { get; set; } = id => throw new ObjectException(id);
        public IDataService Next { get; set; }

        public Task<IBundle> GetObjectBundleByIDAsync(ID id, CachePolicy cachePolicy = CachePolicy.CachedAndRemote, DataServiceMode targetMode = DataServiceMode.Online)
        {
            Requests.Add(id);
            try { return Task.FromResult(Serve(id)); }
            catch (Exception e) { return Task.FromException<IBundle>(e); }
        }
    }

    public static class Xml
    {
        public const string Ns = "xmlns=\"" + SerializerBase.XmlNamespace + "\"";

        public static Stream Stream(string xml) => new MemoryStream(Encoding.UTF8.GetBytes(xml));
    }

    /// <summary>
    /// Classes that replace Mvx.IoCProvider or ServicesCore.Settings run one after another.
    /// </summary>
    [CollectionDefinition(Name)]
    public class StaticsCollection
    {
        public const string Name = "Core statics";
    }

    /// <summary>
    /// A fresh container with what the core code resolves: log scopes, English texts, settings with
    /// the memory cache on, a recording preview cache and web service, a data service whose online
    /// source is Source and whose offline store is a LocalStorage in a temporary folder, and the
    /// session model that reports read.
    /// </summary>
    public sealed class CoreEnvironment : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("core-tests").FullName;
        public readonly BundleSource Source = new BundleSource();
        public readonly Fake<IWebService> WebService;
        public readonly Fake<IReportPreviewCacheCore> PreviewCache;
        public readonly Storage LocalStorage;
        public readonly CoreDataService DataService;

        public CoreEnvironment()
        {
            Pelmerel.Mobile.DeltaMaster.Core.Diagnostics.LogScopes.GetScopes();
            Strings.Initialize(new StringManagerCore(new[] { new CultureInfo("en") }));
            var ioc = new MvxIoCContainer();
            Mvx.IoCProvider = ioc;
            ioc.RegisterSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
            ioc.RegisterSingleton(Fake<ILog>.Create(out _));
            ServicesCore.Settings = Fake<ISettings>.Create(out _, (member, args) => member == "get_MemoryCacheEnabled" ? true : null);
            ioc.RegisterSingleton(Fake<IReportPreviewCacheCore>.Create(out PreviewCache));
            var webService = Fake<IWebService>.Create(out WebService);
            ioc.RegisterSingleton(webService);
            var fileStore = Fake<IFileStore>.Create(out _, (member, args) => member == nameof(IFileStore.GetFullPath) ? Path.Combine(Folder, (string)args[1]) : null);
            LocalStorage = new Storage(NullLoggerFactory.Instance, fileStore);
            DataService = new CoreDataService(webService, LocalStorage, Source, DataServiceMode.Online, NullLoggerFactory.Instance);
            ioc.RegisterSingleton(DataService);
            ioc.RegisterSingleton(new SessionBasedModel(webService, DataService, NullLoggerFactory.Instance));
        }

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
