/*
 * Maps simple class names to view-model types marked with ExportViewModel, found by scanning
 * registered assemblies, and resolves them through Unity by name via the string indexer.
 * PagesModule.OnInitialized feeds each module's assembly in through RegisterAssembly. Only one
 * instance can be constructed; it is exposed through the static Instance property.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using Unity;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

public class ViewModelLocator : IViewModelLocator
{
    /// <summary>
    /// Set by the constructor and never cleared, so any second construction throws, even if the
    /// first instance is no longer used.
    /// </summary>
    public static ViewModelLocator Instance { get; private set; }

    private static readonly ILog Log = LogManager.GetLogger(typeof(ViewModelLocator));

    private readonly List<Assembly> _assemblies = new List<Assembly>();

    /// <summary>
    /// Keyed by Type.Name without namespace, so two exported types with the same simple name cannot
    /// both be registered.
    /// </summary>
    private readonly Dictionary<string, Type> _viewModelTypes = new Dictionary<string, Type>();

    private IUnityContainer Container { get; set; }

    public ViewModelLocator(IUnityContainer container)
    {
        if(Instance != null)
        {
            throw new InvalidOperationException("View model locator instance already exists.");
        }

        Instance = this;
        Container = container;
    }

    public object this[string name]
    {
        get { return ResolveViewModel(name); }
    }

    public void RegisterAssembly(Assembly assembly)
    {
        if(assembly == null)
        {
            throw new ArgumentNullException("assembly");
        }

        // An assembly already registered is ignored, so repeated calls are harmless.
        if(_assemblies.Contains(assembly))
        {
            return;
        }

        Log.InfoFormat("Loading view model types for assembly: {0}", assembly.FullName);
        _assemblies.Add(assembly);
        foreach(var type in assembly.GetTypes())
        {
            // The inherit argument is false, so a type counts only if the attribute sits on the
            // type itself, not on a base class.
            if(type.GetCustomAttributes(typeof(ExportViewModelAttribute), false).Length <= 0)
            {
                continue;
            }

            // Dictionary.Add throws ArgumentException on a duplicate name. Types added earlier in
            // the loop stay registered, and because the assembly is already in _assemblies, a
            // retry returns early.
            _viewModelTypes.Add(type.Name, type);
            Container.RegisterType(type);
            Log.VerboseFormat("Registered view model: {0}", type.Name);
        }
    }

    private object ResolveViewModel(string name)
    {
        Type t;
        if(!_viewModelTypes.TryGetValue(name, out t))
        {
            Log.ErrorFormat("No view model named '{0}' registered.", name);
            throw new InvalidOperationException("No view model with this name registered: " + name);
        }

        // RegisterType without a lifetime manager uses Unity's transient default, so each lookup
        // builds a new view model.
        var viewModel = Container.Resolve(t);
        if(viewModel == null)
        {
            Log.ErrorFormat("Failed to resolve view model object named '{0}'.", name);
            throw new InvalidOperationException("Failed to resolve view model: " + name);
        }

        return viewModel;
    }
}
