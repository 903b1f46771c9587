namespace Dratavo.DorriRo.Framework.RestApi.ModelBinders
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.Extensions.DependencyInjection;
    using Dratavo.Api.Metadata.DataRetrieval;
    using Dratavo.DorriRo.Framework.Client.Models;

    /// <summary>
    /// Binds a <see cref="SortOrderCollection{T}"/> from an order text such as "name,lastCheckIn-":
    /// comma separated property paths of <typeparamref name="T"/>, a trailing "-" sorting
    /// descending. A name the property mappings hold is replaced by the property path it maps to;
    /// a name that is no property of T is a model error, and a repeated one counts once.
    /// </summary>
    /// <typeparam name="T">The type of the sorted items.</typeparam>
    public class SortOrderModelBinder<T> : IModelBinder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SortOrderModelBinder{T}"/> class.
        /// </summary>
        /// <param name="propertyMappings">Names the client sorts by, mapped to the property paths of T they stand for.</param>
        public SortOrderModelBinder(IDictionary<string, object> propertyMappings)
        {
            this.PropertyMappings = new Dictionary<string, object>(propertyMappings ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SortOrderModelBinder{T}"/> class with no property
        /// mappings; MVC uses it for [ModelBinder(typeof(SortOrderModelBinder&lt;T&gt;))].
        /// </summary>
        [ActivatorUtilitiesConstructor]
        public SortOrderModelBinder()
            : this(null)
        {
        }

        private IDictionary<string, object> PropertyMappings { get; }

        /// <inheritdoc/>
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            if (bindingContext == null)
            {
                throw new ArgumentNullException(nameof(bindingContext));
            }

            var text = bindingContext.ValueProvider.GetValue(bindingContext.ModelName).FirstValue;
            if (string.IsNullOrWhiteSpace(text))
            {
                return Task.CompletedTask;
            }

            var orders = new SortOrderCollection<T>();
            foreach (var item in text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var name = item.TrimEnd('-').Trim();
                if (this.PropertyMappings.TryGetValue(name, out var mapped) && mapped != null)
                {
                    name = mapped.ToString();
                }

                if (!IsPropertyPath(name))
                {
                    bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, string.Format(CultureInfo.InvariantCulture, "{0} cannot be sorted by '{1}'.", typeof(T).Name, name));
                    return Task.CompletedTask;
                }

                if (orders.All(order => !string.Equals(order.By, name, StringComparison.OrdinalIgnoreCase)))
                {
                    orders.Add(new DataRetrievalOrder { By = name, Descending = item.EndsWith('-') });
                }
            }

            bindingContext.Result = ModelBindingResult.Success(orders);
            return Task.CompletedTask;
        }

        private static bool IsPropertyPath(string path)
        {
            var type = typeof(T);
            foreach (var name in path.Split('.'))
            {
                type = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.PropertyType;
                if (type == null)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
