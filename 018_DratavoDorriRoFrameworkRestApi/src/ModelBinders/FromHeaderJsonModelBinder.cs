namespace Dratavo.DorriRo.Framework.RestApi.ModelBinders
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Newtonsoft.Json;

    /// <summary>
    /// Binds a model from the JSON text of the request header the binder is named with, e.g.
    /// [ModelBinder(typeof(FromHeaderJsonModelBinder), Name = "hd-mc-tokens")]. An absent header
    /// leaves the model unbound (null); text that is not JSON of the model type is a model error.
    /// </summary>
    public class FromHeaderJsonModelBinder : IModelBinder
    {
        /// <inheritdoc/>
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            if (bindingContext == null)
            {
                throw new ArgumentNullException(nameof(bindingContext));
            }

            var headerName = bindingContext.BinderModelName ?? bindingContext.ModelName;
            string json = bindingContext.HttpContext.Request.Headers[headerName];
            if (string.IsNullOrWhiteSpace(json))
            {
                return Task.CompletedTask;
            }

            try
            {
                bindingContext.Result = ModelBindingResult.Success(JsonConvert.DeserializeObject(json, bindingContext.ModelType));
            }
            catch (JsonException)
            {
                bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, string.Format(CultureInfo.InvariantCulture, "The header {0} is not valid JSON of {1}.", headerName, bindingContext.ModelType.Name));
            }

            return Task.CompletedTask;
        }
    }
}
