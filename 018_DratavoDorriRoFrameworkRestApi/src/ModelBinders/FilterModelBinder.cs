namespace Dratavo.DorriRo.Framework.RestApi.ModelBinders
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Dratavo.DorriRo.Framework.Client.Models;

    /// <summary>
    /// Binds a <see cref="FilterCollection{T}"/> from a filter text such as "title:printer,status:Open,status:New":
    /// comma separated "property:value" pairs, the values of one property joined in one
    /// <see cref="StringPropertyExpression"/>. A property that <typeparamref name="T"/> lacks, or a
    /// pair without ":", is a model error.
    /// </summary>
    /// <typeparam name="T">The type of the filtered items.</typeparam>
    public class FilterModelBinder<T> : IModelBinder
    {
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

            var filter = new FilterCollection<T>();
            foreach (var item in text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var separator = item.IndexOf(':');
                var property = separator > 0 ? typeof(T).GetProperty(item.Substring(0, separator).Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) : null;
                if (property == null)
                {
                    bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, string.Format(CultureInfo.InvariantCulture, "'{0}' is no filter of {1}.", item, typeof(T).Name));
                    return Task.CompletedTask;
                }

                var expression = filter.FirstOrDefault(e => e.PropertyName == property.Name);
                if (expression == null)
                {
                    expression = new StringPropertyExpression { PropertyName = property.Name };
                    filter.Add(expression);
                }

                expression.Values.Add(item.Substring(separator + 1).Trim());
            }

            bindingContext.Result = ModelBindingResult.Success(filter);
            return Task.CompletedTask;
        }
    }
}
