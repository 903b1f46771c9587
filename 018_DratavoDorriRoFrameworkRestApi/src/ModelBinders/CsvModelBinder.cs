namespace Dratavo.DorriRo.Framework.RestApi.ModelBinders
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc.ModelBinding;

    /// <summary>
    /// Binds a list from comma separated values, given once ("ids=1,2,3") or repeated
    /// ("ids=1&amp;ids=2"). An absent value leaves the model unbound (null); an item that does not
    /// convert to the element type is a model error.
    /// </summary>
    public class CsvModelBinder : IModelBinder
    {
        /// <inheritdoc/>
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            if (bindingContext == null)
            {
                throw new ArgumentNullException(nameof(bindingContext));
            }

            var valueResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            if (valueResult == ValueProviderResult.None)
            {
                return Task.CompletedTask;
            }

            var modelType = bindingContext.ModelType;
            var elementType = modelType.IsArray ? modelType.GetElementType() : modelType.GetGenericArguments().FirstOrDefault() ?? typeof(string);
            var converter = TypeDescriptor.GetConverter(elementType);
            var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));

            foreach (var text in valueResult.Values.SelectMany(value => (value ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)))
            {
                try
                {
                    items.Add(converter.ConvertFromInvariantString(text));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is NotSupportedException)
                {
                    bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, string.Format(CultureInfo.InvariantCulture, "The value '{0}' is not valid for {1}.", text, bindingContext.ModelName));
                    return Task.CompletedTask;
                }
            }

            if (modelType.IsArray)
            {
                var array = Array.CreateInstance(elementType, items.Count);
                items.CopyTo(array, 0);
                bindingContext.Result = ModelBindingResult.Success(array);
            }
            else
            {
                bindingContext.Result = ModelBindingResult.Success(items);
            }

            return Task.CompletedTask;
        }
    }
}
