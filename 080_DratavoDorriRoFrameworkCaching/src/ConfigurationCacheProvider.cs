/*
 * Holds configuration objects in a concurrent in-memory map keyed by ConfigurationKey and keeps
 * other services in step through a messenger. Add and the indexer copy values through a JSON round
 * trip, while TryGetValue and GetItems hand out the stored instances. Add and Remove can publish
 * Edit or Delete messages named after the configured service. HandleDataSourceChanged applies such
 * messages, deserializing edit data only into a type whose assembly AssemblyTrustHelper accepts.
 * When a type has global settings, storing one instance copies those global values onto every
 * cached instance of that type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Helpers;

namespace Dratavo.DorriRo.Framework.Caching
{
    public class ConfigurationCacheProvider : IConfigurationCacheProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigurationCacheProvider));

        /// <summary>
        /// TypeNameHandling.All writes type markers into the JSON, so CloneValue rebuilds the
        /// concrete runtime type even though it deserializes to object.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            Formatting = Formatting.None,
            ContractResolver = new AllPropertiesResolver(),
            Culture = CultureInfo.InvariantCulture
        };

        /// <summary>
        /// Incoming message data is read with no type-name handling. The target type comes only
        /// from the message's TypeName, after the checks in MapToConfig.
        /// </summary>
        private static readonly JsonSerializerSettings MessageDeserializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            Formatting = Formatting.None,
            ContractResolver = new AllPropertiesResolver(),
            Culture = CultureInfo.InvariantCulture
        };

        private static readonly JsonSerializer JsonSerializer = JsonSerializer.Create(JsonSerializerSettings);

        private IMessenger Messenger
        {
            get;
        }

        private ConfigurationCacheProviderConfig Configuration
        {
            get;
        }

        private ConcurrentDictionary<ConfigurationKey, object> CachedItems
        {
            get;
            set;
        } = new ConcurrentDictionary<ConfigurationKey, object>();

        /// <summary>
        /// Returns a clone, so changes to the result do not reach the cache. A missing key throws
        /// KeyNotFoundException instead of returning null.
        /// </summary>
        public object this[ConfigurationKey index]
        {
            get
            {
                if (CachedItems.TryGetValue(index, out var value))
                {
                    return CloneValue(value);
                }

                throw new KeyNotFoundException();
            }
        }

        public ConfigurationCacheProvider(IMessenger messenger, ConfigurationCacheProviderConfig configuration)
        {
            Messenger = messenger;
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            // ServiceName is required because PublishUpdates builds the message names from it.
            // Null or empty throws ArgumentException.
            PerformValidation();
        }

        private void PerformValidation()
        {
            if (string.IsNullOrEmpty(Configuration.ServiceName))
            {
                throw new ArgumentException("MessageName should be provided");
            }
        }

        public IDictionary<ConfigurationKey, object> GetItems()
        {
            // The dictionary is a copy, but its values are the cached instances themselves.
            return new Dictionary<ConfigurationKey, object>(CachedItems);
        }

        public bool Remove(ConfigurationKey key)
        {
            return Remove(key, true);
        }

        public bool Remove(ConfigurationKey key, bool sendUpdates)
        {
            // Local removal and publishing are independent. A Delete message goes out even when
            // the key was absent, and the return value reports only the local removal.
            var removed = CachedItems.TryRemove(key, out var _);

            if (sendUpdates)
            {
                PublishUpdates(Operation.Delete, key, (object)null);
            }

            return removed;
        }

        public void Add(ConfigurationKey key, object configuration, bool sendUpdates)
        {
            // The object stored and published is a clone, so the caller can keep changing its own
            // instance.
            var newConfiguration = CloneValue(configuration);
            AddItem(key, newConfiguration);

            if (sendUpdates)
            {
                PublishUpdates(Operation.Edit, key, newConfiguration);
            }
        }

        private void AddItem(ConfigurationKey key, object newConfiguration)
        {
            // Indexer assignment replaces any existing entry for the key.
            CachedItems[key] = newConfiguration;

            // TypeDetails has an entry only for types already seen by ConfigurationKey.BuildKey.
            // For types with global settings, the global property values of the new object are
            // then copied onto every cached object of the same type. Example: storing a group-5
            // entry with a changed global setting also changes that setting on cached group-7 and
            // user-level entries of the type.
            if (ConfigurationKey.TypeDetails.TryGetValue(key.ConfigurationType, out var configurationTypeDetails) && configurationTypeDetails.HasGlobalSettings)
            {
                var updateActions = GetConflictResolutionActions(key.ConfigurationType, newConfiguration);
                foreach (var item in CachedItems.Values)
                {
                    // Requires an exact type match, so instances of derived types are left
                    // untouched.
                    if (item.GetType() == key.ConfigurationType)
                    {
                        foreach (var action in updateActions)
                        {
                            action(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the same properties that ConfigurationKey counts as global: not a group setting
        /// and with UserAccessSetting None.
        /// </summary>
        private static ICollection<Action<object>> GetConflictResolutionActions(Type type, object newConfiguration)
        {
            var updateActions = new List<Action<object>>();
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);

            foreach (var propertyInfo in properties)
            {
                if (propertyInfo.GetCustomAttributes(typeof(ConfigurationSettingAttribute), true).FirstOrDefault() is ConfigurationSettingAttribute configurationSetting)
                {
                    if (!configurationSetting.IsGroupSetting && configurationSetting.UserAccessSetting == UserAccessTypes.None)
                    {
                        updateActions.Add(GenerateSetPropertyAction(newConfiguration, propertyInfo));
                    }
                }
            }

            return updateActions;
        }
        private static Action<object> GenerateSetPropertyAction(object instance, PropertyInfo propertyInfo)
        {
            var propertyClojure = propertyInfo;
            var instanceClojure = instance;
            // The value is read from the source object each time the action runs, not when the
            // action is built.
            return destination =>
            {
                var propertyValue = propertyClojure.GetValue(instanceClojure);
                propertyClojure.SetValue(destination, propertyValue);
            };
        }

        public bool TryGetValue(ConfigurationKey key, out object value)
        {
            return CachedItems.TryGetValue(key, out value);
        }

        public void Clear()
        {
            // Swapping in a new dictionary leaves code still enumerating the old one undisturbed.
            // No message is published.
            CachedItems = new ConcurrentDictionary<ConfigurationKey, object>();
        }

        ~ConfigurationCacheProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // We have no unmanaged resources, everything is in memory
        }

        public void HandleDataSourceChanged(IMessage message)
        {
            // Messages not typed as ConfigurationUpdatedMessage, and those with null content, are
            // ignored.
            if (message is IMessage<ConfigurationUpdatedMessage> typedMessage)
            {
                if (typedMessage.TypedContent == null)
                {
                    return;
                }

                HandleConfigurationUpdate(typedMessage.TypedContent);
            }
        }

        private void HandleConfigurationUpdate(ConfigurationUpdatedMessage typedMessage)
        {
            var configurationKey = MapToConfigKey(typedMessage);
            // Received changes update only the local map through AddItem or TryRemove, so they are
            // not published again. Any operation other than Edit or Delete throws.
            switch (typedMessage.Operation)
            {
                case Operation.Edit:
                    var configuration = MapToConfig(typedMessage);
                    AddItem(configurationKey, configuration);
                    break;
                case Operation.Delete:
                    CachedItems.TryRemove(configurationKey, out var _);
                    break;
                default:
                    throw new InvalidOperationException("Only Edit and Delete operations supported");
            }
        }

        private void PublishUpdates<T>(Operation operation, ConfigurationKey key, T configuration)
            where T : new()
        {
            Log.TraceBegin();

            // When ShouldUseMessenger is false, the method only logs and sends nothing.
            if (Configuration.ShouldUseMessenger)
            {
                string messageName;
                switch (operation)
                {
                    case Operation.Add:
                    case Operation.Edit:
                        messageName = MessageNames.Configurations.Updated(Configuration.ServiceName);
                        break;
                    case Operation.Delete:
                        messageName = MessageNames.Configurations.Deleted(Configuration.ServiceName);
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                var message = BuildMessage(operation, key, configuration);
                // Waits for the publish to finish, so the calling Add or Remove blocks. Publish
                // failures reach that caller wrapped in AggregateException.
                Messenger.PublishAsync(messageName, message).Wait();
            }

            Log.TraceEnd();
        }

        internal static ConfigurationUpdatedMessage BuildMessage<T>(Operation operation, ConfigurationKey key, T configuration)
            where T : new()
        {
            // Deletes carry null Data. The type name is assembly-qualified so that Type.GetType on
            // the receiving side can resolve it outside the calling assembly.
            return new ConfigurationUpdatedMessage()
            {
                Operation = operation,
                GroupId = key.GroupId,
                UserInfoPublicId = key.UserInfoPublicId,
                TypeName = key.ConfigurationType.AssemblyQualifiedName,
                Data = configuration == null ? null : SerializeConfiguration(configuration)
            };
        }

        private static object MapToConfig(ConfigurationUpdatedMessage typedMessage)
        {
            // Type.GetType returns null for a name it cannot resolve. Both that case and an
            // untrusted assembly stop the update before any JSON is deserialized.
            var type = Type.GetType(typedMessage.TypeName);
            if (type == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Error_TypeNotFound_DeserializationAborted, typedMessage.TypeName));
            }

            var assembly = type.Assembly;
            if (!AssemblyTrustHelper.IsTrustedAssembly(assembly))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Error_AssemblyIsUntrusted_DeserializationAborted, assembly.FullName, type.FullName));
            }

            if (typedMessage.Data != null)
            {
                // The data is bound to the resolved type. Null Data yields a null configuration.
                return JsonConvert.DeserializeObject(typedMessage.Data, type, MessageDeserializerSettings);
            }

            return null;
        }

        private static ConfigurationKey MapToConfigKey(ConfigurationUpdatedMessage typedMessage)
        {
            // The key is rebuilt through BuildKey, so the group and user parts are dropped by the
            // same rules the sender applied.
            return ConfigurationKey.BuildKey(typedMessage.GroupId, typedMessage.UserInfoPublicId, Type.GetType(typedMessage.TypeName));
        }

        internal static string SerializeConfiguration<T>(T configuration)
            where T : new()
        {
            using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            {
                JsonSerializer.Serialize(stringWriter, configuration, typeof(T));
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Deep copy by JSON round trip: only what the serializer writes survives, and the result
        /// type comes from the type markers. Null in gives null out.
        /// </summary>
        public static object CloneValue(object value) => JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value, JsonSerializerSettings), JsonSerializerSettings);
    }

    class AllPropertiesResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            // Undoes the default resolver's ignore decisions, for example for [JsonIgnore]
            // members, so clones and messages include every property it creates.
            property.Ignored = false;
            return property;
        }
    }
}
