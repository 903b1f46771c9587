/*
 * Turns the skip, take and order query values into a bound options object. BindModelAsync parses
 * skip and take through TryGetInt, creates the requested model type, and fills Order only when
 * that type is DataRetrievalOptions. A value that does not parse leaves the result unset and
 * records a model-state error instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dratavo.Api.Metadata.DataRetrieval
{
    /// <summary>
    /// Data retrieval options model binder.
    /// </summary>
    /// <example><![CDATA[
    /// /api/terminals?skip=0&take=10
    ///              &order=serialNumber,model-
    /// ]]></example>
    public sealed class DataRetrievalOptionsModelBinder : IModelBinder
    {
        /// <summary>
        /// Reads skip, take and order; a field name ending in "-" sorts descending. With none of
        /// them given, the model stays unbound (null).
        /// </summary>
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var valueProvider = bindingContext.ValueProvider;
            if (!valueProvider.ContainsPrefix("skip") && !valueProvider.ContainsPrefix("take") && !valueProvider.ContainsPrefix("order"))
            {
                return Task.CompletedTask;
            }

            // A missing or empty value gives null, not failure; because of short-circuiting, a bad
            // skip stops take from being read, so only one error is recorded.
            if (!TryGetInt(bindingContext, "skip", out var skip) || !TryGetInt(bindingContext, "take", out var take))
            {
                return Task.CompletedTask;
            }

            // The instance comes from the bound type, so that type must derive from
            // DataRetrievalOptionsSkipTakeOnly and have a parameterless constructor.
            var options = (DataRetrievalOptionsSkipTakeOnly)Activator.CreateInstance(bindingContext.ModelType);
            options.Skip = skip;
            options.Take = take;
            if (options is DataRetrievalOptions orderedOptions)
            {
                // For "serialNumber, model-" this gives serialNumber ascending and model
                // descending; with no order value the array is empty, not null.
                orderedOptions.Order = (valueProvider.GetValue("order").FirstValue ?? string.Empty)
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(x => new DataRetrievalOrder { By = x.TrimEnd('-'), Descending = x.EndsWith('-') })
                    .ToArray();
            }

            bindingContext.Result = ModelBindingResult.Success(options);
            return Task.CompletedTask;
        }

        private static bool TryGetInt(ModelBindingContext bindingContext, string name, out int? value)
        {
            value = null;
            var text = bindingContext.ValueProvider.GetValue(name).FirstValue;
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            // NumberStyles.Integer accepts a leading sign, so "-5" gives -5; 3000000000 overflows
            // Int32 and fails.
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
            {
                value = number;
                return true;
            }

            bindingContext.ModelState.TryAddModelError(name, string.Format(CultureInfo.InvariantCulture, "The value '{0}' is not valid for {1}.", text, name));
            return false;
        }
    }
}
