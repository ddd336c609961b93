/*
 * Supplies objects by ID through a chain of data services and keeps per-server database
 * credentials for requests. DataService sits at the head of the chain and rebuilds it on each mode
 * change. Online, the chain is an optional memory cache followed by the web service (or a test
 * service). Offline, it is an optional memory cache, then local storage, then a null service. A
 * logging link stands before each of these. Each object request is passed down through the links'
 * Next properties. DatabaseCredentialsProvider wraps a request in a retry loop that reuses a
 * stored credential, drops one that was sent and rejected, and otherwise asks the user through a
 * dialog, one caller at a time.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.Diagnostics;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using LogScopes = Pelmerel.Mobile.DeltaMaster.Core.Diagnostics.LogScopes;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Threading;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Pgk.Extensions;
using DeltaMasterApp.Core.Services;
using MvvmCross;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    /// <summary>
    /// Holds the login for one server and app id; reading Username or Password sets
    /// WasUsedAtLeastOnce, which is how the retry logic tells a credential that has been handed out
    /// from a fresh one.
    /// </summary>
    internal class DatabaseCredential
    {
        internal string Server { get; private set; }
        internal int AppId { get; private set; }

        private string _username;
        internal string Username
        {
            get
            {
                // Any read counts as use, even one made only to copy the value; the constructor
                // assigns through the private setter and so leaves the flag false.
                WasUsedAtLeastOnce = true;
                return _username;
            }
            private set => _username = value;
        }

        private string _password;
        internal string Password
        {
            get
            {
                WasUsedAtLeastOnce = true;
                return _password;
            }
            private set => _password = value;
        }

        internal bool WasUsedAtLeastOnce { get; private set; }

        /// <summary>
        /// Server and username must not be null, but password may be;
        /// AddDatabaseCredentialIfAvailable then sends no password argument.
        /// </summary>
        internal DatabaseCredential(string server, int appId, string username, string password)
        {
            if(server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }

            if (username == null)
            {
                throw new ArgumentNullException(nameof(username));
            }
            
            Server = server;
            AppId = appId;
            Username = username;
            Password = password;
        }

        /// <summary>
        /// The server comparison ignores case, like the lowercased key in DatabaseCredentials, so
        /// "Srv" with 7 and "srv" with 7 count as the same target.
        /// </summary>
        internal bool IsValidFor(string server, int appId)
        {
            return string.Equals(Server, server, StringComparison.OrdinalIgnoreCase) && AppId == appId;
        }
    }

    /// <summary>
    /// Stores at most one credential per server and app id; every dictionary access takes a lock on
    /// the dictionary itself.
    /// </summary>
    internal class DatabaseCredentials
    {
        private readonly System.Collections.Generic.Dictionary<string, DatabaseCredential> _credentials;

        public DatabaseCredentials()
        {
            _credentials = new System.Collections.Generic.Dictionary<string, DatabaseCredential>();
        }

        /// <summary>
        /// Determines whether there is a database credential for the server and app id that has not
        /// been used yet.
        /// </summary>
        internal bool HasUnusedCredential(string server, int appId)
        {
            if (string.IsNullOrEmpty(server))
            {
                throw new ArgumentNullException(nameof(server));
            }

            var credential = GetCredential(server, appId);

            // A missing credential counts as neither unused nor used, so this and
            // HasUsedCredential both return false for it.
            return credential != null && !credential.WasUsedAtLeastOnce;
        }

        /// <summary>
        /// Determines whether there is a database credentail for the server and app id that has alreay
        /// been used at least once.
        /// </summary>
        internal bool HasUsedCredential(string server, int appId)
        {
            if (string.IsNullOrEmpty(server))
            {
                throw new ArgumentNullException(nameof(server));
            }

            var credential = GetCredential(server, appId);

            return credential != null && credential.WasUsedAtLeastOnce;
        }

        internal DatabaseCredential GetCredential(string server, int appId)
        {
            if (string.IsNullOrEmpty(server))
            {
                throw new ArgumentNullException(nameof(server));
            }

            lock (_credentials)
            {
                DatabaseCredential value;
                return _credentials.TryGetValue(GetKey(server, appId), out value) ? value : null;
            }
        }

        internal void AddOrUpdateCredential(string server, int appId, DatabaseCredential credential)
        {
            if(string.IsNullOrEmpty(server))
            {
                throw new ArgumentNullException(nameof(server));
            }

            if(credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            // Creating a new credential so that WasUsedAtLeastOnce is false.
            // This makes sure that any previous (outdated) credentials are overwritten.
            lock (_credentials)
            {
                // Reading credential.Username and Password here marks the passed-in object as
                // used, but not the copy that is stored.
                _credentials[GetKey(server, appId)] = new DatabaseCredential(server, appId, credential.Username, credential.Password);
            }
        }

        /// <summary>
        /// Removing a key that is not present does nothing.
        /// </summary>
        internal void RemoveCredenital(string server, int appId)
        {
            lock (_credentials)
            {
                _credentials.Remove(GetKey(server, appId));
            }
        }

        private string GetKey(string server, int appId)
        {
            // Lowercasing makes lookups ignore case: server "Srv" with app id 7 gives the key "srv
            // - 7".
            return string.Format("{0} - {1}", server.ToLowerInvariant(), appId);
        }

        internal void Clear()
        {
            lock (_credentials)
            {
                _credentials.Clear();
            }
        }
    }

    /// <summary>
    /// Coordinates credential prompts across concurrent requests: one semaphore lets a single
    /// caller handle a credentials-required answer at a time, and a cancel is remembered per app id
    /// for CleanupTimeout so that callers queued for that app do not each reopen the dialog.
    /// </summary>
    internal class DatabaseCredentialsProvider
    {
        private readonly DatabaseCredentials databaseCredentials = new DatabaseCredentials();
        private readonly System.Threading.SemaphoreSlim tryGetDatabaseCredentialLock = new System.Threading.SemaphoreSlim(1);
        private readonly System.Collections.Generic.Dictionary<int, DateTime> canceledDatabaseCredentialRequests = new System.Collections.Generic.Dictionary<int, DateTime>();
        private static readonly TimeSpan CleanupTimeout = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Item1 is true only when the user cancelled the dialog or a cancellation for this app id
        /// is still recent; Item2 is then default. Results other than Ok and
        /// DatabaseCredentialsRequired are retried with no limit.
        /// </summary>
        internal async Task<Tuple<bool, T>> MakeRequestWithCredentialRetryAsync<T>(
            string server,
            int appId,
            Func<Task<Tuple<RequestResult, T>>> executeRequestFunc)
        {
            var lockTaken = false;
            try
            {
                while (true)
                {
                    // A credential another caller stores while this request is out is tried below
                    // before the user is asked again.
                    var sentCredential = databaseCredentials.GetCredential(server, appId);
                    // The credential read just before this call is the one this attempt is taken
                    // to have sent; reference equality with it later tells whether the stored
                    // credential was rejected or has been replaced since.
                    var tuple = await executeRequestFunc();

                    if (tuple.Item1 == RequestResult.Ok)
                    {
                        return new Tuple<bool, T>(false, tuple.Item2);
                    }

                    if (tuple.Item1 == RequestResult.DatabaseCredentialsRequired)
                    {
                        // Make sure that only one database credential dialog is shown at a time.
                        if (!lockTaken)
                        {
                            // The semaphore is taken at most once per call and held through all
                            // later retries and any dialog until the finally block, so other
                            // callers that get a credentials-required answer wait here meanwhile.
                            await tryGetDatabaseCredentialLock.WaitAsync();
                            lockTaken = true;
                        }

                        // Cancel marks older than CleanupTimeout are dropped first, so a cancel
                        // blocks prompts for that app id for about one second: cancelled at t, a
                        // caller reaching this check at t+0.5 s gets the cancel result without a
                        // dialog, and one at t+1.2 s is prompted again.
                        CleanCanceledDatabaseCredentialRequests();

                        if (canceledDatabaseCredentialRequests.ContainsKey(appId))
                        {
                            return new Tuple<bool, T>(true, default(T));
                        }

                        // Try using any existing credentials for the server and app id.
                        // If there are existing credentials that were already used (to get a reponse from the server),
                        // they are outdated and need to be removed.
                        if (databaseCredentials.HasUsedCredential(server, appId) && databaseCredentials.GetCredential(server, appId) == sentCredential)
                        {
                            // The stored credential is used and is the very one sent, so the
                            // server rejected it; it is removed and the user is prompted. A stored
                            // credential that is unused, or differs from the one sent, is instead
                            // retried through the continue below.
                            databaseCredentials.RemoveCredenital(server, appId);
                        }
                        else if (databaseCredentials.GetCredential(server, appId) != null)
                        {
                            // Retry, but now we should use databaseCredentials inside the request.
                            continue;
                        }

                        // After the removal above, or with nothing stored, this normally opens the
                        // dialog; it returns a stored credential only if one has appeared in
                        // between.
                        var tryGetCredentialResult = await TryGetDatabaseCredentials(server, appId);

                        if (!tryGetCredentialResult.Item1)
                        {
                            // The cancel mark is keyed by app id only, so it applies to every
                            // server with that app id.
                            canceledDatabaseCredentialRequests[appId] = DateTime.UtcNow;
                            return new Tuple<bool, T>(true, default(T));
                        }

                        var credential = tryGetCredentialResult.Item2;

                        // Stored as a fresh unused copy before the loop repeats the request. Once
                        // the request has read it, it counts as used, so a second
                        // credentials-required answer finds it used and equal to the snapshot,
                        // removes it and prompts again.
                        databaseCredentials.AddOrUpdateCredential(server, appId, credential);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    // Released only if this call took it, so an Ok on the first attempt never
                    // touches the semaphore.
                    tryGetDatabaseCredentialLock.Release();
                }
            }
        }

        /// <summary>
        /// Item1 false means the user cancelled the dialog; on success Item2 holds a new credential
        /// for this server and app id, built from the dialog's Item2 as username and Item3 as
        /// password.
        /// </summary>
        private async Task<Tuple<bool, DatabaseCredential>> TryGetDatabaseCredentials(string server, int appId)
        {
            var credential = databaseCredentials.GetCredential(server, appId);

            if (credential != null)
            {
                return new Tuple<bool, DatabaseCredential>(true, credential);
            }

            // The connect requirements are fetched synchronously through AsyncHelper.RunSync, and
            // only their ConnectPassword value is passed to the dialog.
            var requirements = AsyncHelper.RunSync(() => Mvx.IoCProvider.Resolve<IWebService>().GetConnectRequirements(appId, false));

            var loginResult = await Mvx.IoCProvider.Resolve<IDialogService>().ShowDBConnectDialogAsync(requirements.ConnectPassword);

            if (loginResult.Item1)
            {
                return new Tuple<bool, DatabaseCredential>(true, new DatabaseCredential(server, appId, loginResult.Item2, loginResult.Item3));
            }

            return new Tuple<bool, DatabaseCredential>(false, null);
        }

        private void CleanCanceledDatabaseCredentialRequests()
        {
            // Selects app ids whose cancel mark is older than CleanupTimeout by current UTC time
            // and removes them; because the comparison is strict, a mark exactly one second old
            // stays.
            var appIdsToRemove = canceledDatabaseCredentialRequests
                .Where(keyValuePair => DateTime.UtcNow - keyValuePair.Value > CleanupTimeout)
                .Select(keyValuePair => keyValuePair.Key);

            canceledDatabaseCredentialRequests.RemoveWhere(keyValuePair =>
            {
                return appIdsToRemove.Contains(keyValuePair.Key);
            });
        }

        /// <summary>
        /// Drops all stored credentials and cancel marks, so the next credentials-required answer
        /// prompts the user again.
        /// </summary>
        internal void Clear()
        {
            databaseCredentials.Clear();
            canceledDatabaseCredentialRequests.Clear();
        }

        /// <summary>
        /// Copies the stored credential for the server and app id into the request arguments under
        /// "username" and, when it is not empty, "password". Nothing is added when arguments is
        /// null or no credential is stored. Reading Username here marks the stored credential used,
        /// which is what HasUsedCredential later detects.
        /// </summary>
        internal void AddDatabaseCredentialIfAvailable(string server, int appId, ref Common.Collections.NameValueCollectionCore arguments)
        {
            if (string.IsNullOrEmpty(server))
            {
                throw new ArgumentException(nameof(server));
            }

            if (arguments == null)
            {
                return;
            }

            var credential = databaseCredentials.GetCredential(server, appId);

            if (credential == null)
            {
                return;
            }

            arguments["username"] = credential.Username;

            if (!string.IsNullOrEmpty(credential.Password))
            {
                arguments["password"] = credential.Password;
            }
        }
    }

    /// <summary>
    /// Sits at the head of the data-service chain: it holds the current mode, rebuilds the chain
    /// behind it whenever the mode changes, and forwards every object request to the first link.
    /// </summary>
    public class DataService : IChainableDataService
    {
        public DataServiceMode Mode
        {
            get => _mode;
            set => SetMode(value);
        }

        public bool IsOnline => Mode == DataServiceMode.Online;
        public bool IsOffline => Mode == DataServiceMode.Offline;

        private IChainableDataService _next;
        private DataServiceMode _mode;

        public event EventHandler<DataServiceModeChangedEventArgs> ModeChanged;

        public MemoryCache MemoryCache { get; private set; }

        private readonly IChainableDataService _testDataService;
        private readonly ILogger _logger;
        private readonly ILoggerFactory _loggerFactory;

        private IWebService WebService { get; }
        private ILocalStorage LocalStorage { get; }

        public DataService(
            IWebService webService,
            ILocalStorage localStorage,
            IChainableDataService testDataService,
            DataServiceMode initialMode,
            ILoggerFactory loggerFactory)
        {
            WebService = webService;
            LocalStorage = localStorage;
            _loggerFactory = loggerFactory;
            _logger = loggerFactory.CreateLogger<DataService>();
            _testDataService = testDataService;
            // Forced so that the chain is built even when initialMode equals the field's default
            // value, which the equality check in SetMode would otherwise skip.
            SetMode(initialMode, true);
        }

        public void SetMode(DataServiceMode value, bool forceInitialization = false)
        {
            if (value == _mode && !forceInitialization)
            {
                return;
            }

            _mode = value;
            // The new mode is written to the shared settings before the chain is rebuilt.
            ServicesCore.Settings.CurrentDataServiceMode = _mode;
            _logger.LogInformation("Switching to " + _mode.ToString().ToLower() + " mode");
            if (_mode == DataServiceMode.Offline)
            {
                _next = CreateOfflineStack();

                // Offline, the web service is also switched off through SetDisabled; the online
                // branch switches it back on.
                WebService.SetDisabled(true);
            }
            else
            {
                _next = CreateOnlineStack();
                WebService.SetDisabled(false);
            }

            // Cached report previews are cleared on every switch, including the forced call from
            // the constructor, and subscribers are told the new mode afterwards.
            Mvx.IoCProvider.Resolve<IReportPreviewCacheCore>().Clear();

            ModeChanged?.Invoke(this, new DataServiceModeChangedEventArgs(value));
        }

        private IChainableDataService CreateOnlineStack()
        {
            // With the memory cache enabled, the chain is logger, MemoryCache, logger, then the
            // web service or the given test service; otherwise Flatten skips the null entry and
            // the chain starts at the web service's logger. The online cache gets cacheReports
            // false, so report details bypass it.
            var stack = new IEnumerable<IChainableDataService>[]
            {
                ServicesCore.Settings.MemoryCacheEnabled ? AddLogger(MemoryCache = new MemoryCache(false)) : null,
                AddLogger(_testDataService ?? WebService, LogScopes.WebService)
            };
            return ChainServices(Flatten(stack));
        }

        private IChainableDataService CreateOfflineStack()
        {
            // The offline chain is an optional logged memory cache that also caches report
            // details, then logged local storage, then a logged NullDataService as the last link.
            var stack = new IEnumerable<IChainableDataService>[]
            {
                ServicesCore.Settings.MemoryCacheEnabled ? AddLogger(MemoryCache = new MemoryCache(true)) : null,
                AddLogger(LocalStorage),
                AddLogger(new NullDataService(_loggerFactory))
            };

            return ChainServices(Flatten(stack));
        }

        /// <summary>
        /// Concatenates the arrays lazily and skips null entries, which is how a disabled memory
        /// cache drops out of the chain.
        /// </summary>
        private static IEnumerable<T> Flatten<T>(params IEnumerable<T>[] lists)
        {
            foreach (var list in lists)
            {
                if (list == null)
                {
                    continue;
                }

                foreach (var item in list)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The logger comes first in the returned pair, so after chaining each logger forwards to
        /// the service it precedes. It is named after the service's runtime type and, with no scope
        /// given, falls back to LogScopes.DataService.
        /// </summary>
        private IChainableDataService[] AddLogger(IChainableDataService service, LogScope logScope = null)
        {
            return new IChainableDataService[] {
                new LoggingDataService(service.GetType().Name, _loggerFactory, logScope),
                service };
        }

        /// <summary>
        /// Links each service's Next to the one that follows and returns the first service; the
        /// last service's Next is left as it was, and an empty sequence yields null.
        /// </summary>
        private static IChainableDataService ChainServices(IEnumerable<IChainableDataService> services)
        {
            IChainableDataService first = null, last = null;

            foreach (var service in services)
            {
                if (first == null)
                {
                    first = service;
                }

                if (last != null)
                {
                    last.Next = service;
                }

                last = service;
            }

            return first;
        }

        public Task<IBundle> GetObjectBundleByIDAsync(ID id, CachePolicy cachePolicy = CachePolicy.CachedAndRemote, DataServiceMode targetMode = DataServiceMode.Online)
        {
            // just proxy the call
            return _next.GetObjectBundleByIDAsync(id, cachePolicy, targetMode);
        }

        public IDataService Next
        {
            get => _next;
            // DataService is always the head of a chain, so assigning Next throws.
            set => throw new InvalidOperationException();
        }
    }

    public class DataServiceModeChangedEventArgs : EventArgs
    {
        public DataServiceModeChangedEventArgs(DataServiceMode newMode)
        {
            NewMode = newMode;
        }

        public DataServiceMode NewMode { get; }
    }

    /// <summary>
    /// A chain link that writes a debug line naming the wrapped service and the ID, then forwards
    /// the call unchanged to Next.
    /// </summary>
    public class LoggingDataService : IChainableDataService
    {
        private readonly string _name;
        private readonly ILogger _logger;
        private readonly LogScope _logScope;

        public IDataService Next { get; set; }

        public LoggingDataService(string name, ILoggerFactory loggerFactory, LogScope logScope = null)
        {
            _name = name;
            _logger = loggerFactory.CreateLogger<LoggingDataService>();
            _logScope = logScope;
        }

        public Task<IBundle> GetObjectBundleByIDAsync(ID id, CachePolicy cachePolicy = CachePolicy.CachedAndRemote, DataServiceMode targetMode = DataServiceMode.Online)
        {

            // Without its own scope, this link is gated by LogScopes.DataService, which stays null
            // until LogScopes.GetScopes has run.
            if (_logScope == null)
            {
                if (LogScopes.DataService.EffectivelyEnabled)
                {
                    _logger.LogDebug(_name + ".GetObject " + id);
                }
            }
            else
            {
                if (_logScope.EffectivelyEnabled)
                {
                    _logger.LogDebug(_name + ".GetObject " + id, _logScope);
                }
            }

            return Next.GetObjectBundleByIDAsync(id, cachePolicy, targetMode);
        }
    }

    /// <summary>
    /// A chain link that answers from two in-memory caches and forwards misses to Next. Report
    /// details go to a 15-entry cache when cacheReports is true and straight to Next when it is
    /// false; all other object types use a default cache limited to 100 entries.
    /// </summary>
    public class MemoryCache : IChainableDataService
    {
        private readonly MemoryCache<ID, IBundle> defaultCache;
        private readonly MemoryCache<ID, IBundle> reportCache;

        public IDataService Next { get; set; }
        private bool cacheReports { get; set; }

        public MemoryCache(bool cacheReports)
        {
            defaultCache = new MemoryCache<ID, IBundle>();
            reportCache = new MemoryCache<ID, IBundle> { MaxEntries = 15 };

            // The delegates read Next at call time, so misses reach the Next that ChainServices
            // assigns after construction.
            defaultCache.NextGetObjectByIDAsync = (id, cachePolicy, targetMode) => Next.GetObjectBundleByIDAsync(id, cachePolicy, targetMode);
            reportCache.NextGetObjectByIDAsync = (id, cachePolicy, targetMode) => Next.GetObjectBundleByIDAsync(id, cachePolicy, targetMode);

            this.cacheReports = cacheReports;
        }

        public Task<IBundle> GetObjectBundleByIDAsync(ID id, CachePolicy cachePolicy, DataServiceMode targetMode)
        {
            if (id.ObjectType == ObjectType.ReportDetails && cacheReports)
            {
                return reportCache.GetObjectByIDAsync(id, cachePolicy, targetMode);
            }

            if (id.ObjectType == ObjectType.ReportDetails)
            {
                return Next.GetObjectBundleByIDAsync(id, cachePolicy, targetMode);
            }

            return defaultCache.GetObjectByIDAsync(id, cachePolicy, targetMode);
        }

        /// <summary>
        /// Removes the ID from both caches; removing an absent ID does nothing.
        /// </summary>
        public void Invalidate(ID id)
        {
            reportCache.Invalidate(id);
            defaultCache.Invalidate(id);
        }

        public void Clear()
        {
            reportCache.Clear();
            defaultCache.Clear();
        }
    }

    internal class MemoryCacheEntry<TValue>
    {
        public TValue Value { get; set; }

        /// <summary>
        /// The value of the time counter when this entry was accessed last.
        /// </summary>
        public int LastAccess { get; set; }

        /// <summary>
        /// The wall clock time when this entry was stored.
        /// </summary>
        public DateTime StorageTime { get; set; }
    }

    /// <summary>
    /// A size-limited cache with expiry: a lookup counter serves as the clock for
    /// least-recently-used eviction, and each entry expires MaxEntryLifetime after it was stored,
    /// however often it is read.
    /// </summary>
    internal class MemoryCache<TId, TValue>
        where TId : class
    {
        /// <summary>
        /// A logical clock bumped once per lookup, hit or miss; entries record it as LastAccess.
        /// </summary>
        private int _time;
        private readonly Dictionary<TId, MemoryCacheEntry<TValue>> _cache = new Dictionary<TId, MemoryCacheEntry<TValue>>();
        private int _maxEntries = 100;
        /// <summary>
        /// Fetches the value on a miss; it must be set before the first lookup.
        /// </summary>
        public Func<TId, CachePolicy, DataServiceMode, Task<TValue>> NextGetObjectByIDAsync;

        /// <summary>
        /// The maximum time a value stays valid after it was stored in the cache.
        /// </summary>
        public TimeSpan MaxEntryLifetime { get; set; }

        /// <summary>
        /// The maximum number of entries in the cache. Set to zero or a negative number to not limit the
        /// number of entries.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Thrown when trying to change the maximal cache size while the cache is not empty
        /// </exception>
        public int MaxEntries
        {
            get => _maxEntries;
            set
            {
                // The limit can change only while the cache is empty, as in the object initializer
                // that sets 15 right after construction.
                if (_cache.Count > 0)
                {
                    throw new InvalidOperationException();
                }

                _maxEntries = value;
            }
        }

        public MemoryCache()
        {
            MaxEntryLifetime = TimeSpan.FromMinutes(5);
        }
        public virtual async Task<TValue> GetObjectByIDAsync(TId id, CachePolicy cachePolicy, DataServiceMode targetMode)
        {
            _time++;

            // A hit must also be younger than MaxEntryLifetime; an expired hit is removed and then
            // fetched again, just like a miss.
            if (_cache.TryGetValue(id, out MemoryCacheEntry<TValue> entry))
            {
                if (IsEntryValid(entry, DateTime.Now))
                {
                    // Update the cache entry's access time.
                    entry.LastAccess = _time;
                    return entry.Value;
                }
                else
                {
                    // Entry expired.
                    _cache.Remove(id);
                }
            }

            // Null results are returned but not stored, so the same ID is fetched again on the
            // next lookup.
            TValue value = await NextGetObjectByIDAsync(id, cachePolicy, targetMode);

            if (value != null)
            {
                Store(id, value);
            }

            return value;
        }

        private void Store(TId id, TValue value)
        {
            // At most one entry is evicted per store: with MaxEntries 15 and 15 entries present,
            // one is removed and the new entry brings the count back to 15. A limit of zero or
            // less never evicts.
            if (_maxEntries > 0 && _cache.Count >= _maxEntries)
            {
                RemoveInvalidOrLeastRecentlyUsedEntry();
            }

            // The indexer overwrites any entry already stored under this ID.
            _cache[id] = new MemoryCacheEntry<TValue>
            {
                Value = value,
                LastAccess = _time,
                StorageTime = DateTime.Now
            };
        }

        public void Invalidate(TId id)
        {
            _cache.Remove(id);
        }

        /// <summary>
        /// Prefers the first expired entry met during enumeration and stops there. If none has
        /// expired, it removes the entry with the smallest LastAccess; for LastAccess values 3, 9
        /// and 5, the entry with 3 goes.
        /// </summary>
        private void RemoveInvalidOrLeastRecentlyUsedEntry()
        {
            TId invalidId = default(TId);
            TId leastRecentlyUsedId = default(TId);
            var referenceTime = DateTime.Now;
            var minLastAccess = int.MaxValue;

            foreach (var entry in _cache)
            {
                if (!IsEntryValid(entry.Value, referenceTime))
                {
                    invalidId = entry.Key;
                    break;
                }

                if (entry.Value.LastAccess < minLastAccess)
                {
                    leastRecentlyUsedId = entry.Key;
                    minLastAccess = entry.Value.LastAccess;
                }
            }

            // TId is a reference type, so a null invalidId means no expired entry was found.
            if (invalidId != null)
            {
                _cache.Remove(invalidId);
            }
            else
            {
                _cache.Remove(leastRecentlyUsedId);
            }
        }

        private bool IsEntryValid(MemoryCacheEntry<TValue> entry, DateTime referenceTime)
        {
            // An age equal to the lifetime still counts as valid: with the default 5 minutes, an
            // entry stored at T is valid at exactly T+5 min and expired one tick later. Times come
            // from DateTime.Now.
            return referenceTime - entry.StorageTime <= MaxEntryLifetime;
        }

        public void Clear()
        {
            _cache.Clear();
        }
    }
}
