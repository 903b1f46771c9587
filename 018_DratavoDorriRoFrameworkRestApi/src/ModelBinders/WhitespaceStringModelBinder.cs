namespace Dratavo.DorriRo.Framework.RestApi.ModelBinders
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc.ModelBinding;

    /// <summary>
    /// Binds a string as it was sent: an empty or white space value stays a string instead of
    /// becoming null, so that null means "not given".
    /// </summary>
    public class WhitespaceStringModelBinder : IModelBinder
    {
        /// <inheritdoc/>
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            if (bindingContext == null)
            {
                throw new ArgumentNullException(nameof(bindingContext));
            }

            var valueResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            if (valueResult != ValueProviderResult.None)
            {
                bindingContext.Result = ModelBindingResult.Success(valueResult.FirstValue ?? string.Empty);
            }

            return Task.CompletedTask;
        }
    }
}
