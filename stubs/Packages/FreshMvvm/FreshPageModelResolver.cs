// Stand-in for FreshMvvm's FreshPageModelResolver (package not served): builds a page model through
// FreshIOC, finds its page by name (XPageModel -> XPage) and binds the two.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        static readonly ConcurrentDictionary<Type, Type> pageTypes = new ConcurrentDictionary<Type, Type>();

        public static Page ResolvePageModel<T>(object initData) where T : FreshBasePageModel =>
            ResolvePageModel(initData, FreshIOC.Container.Resolve<T>());

        internal static Page ResolvePageModel(object initData, FreshBasePageModel pageModel)
        {
            var page = (Page)FreshIOC.Container.Resolve(pageTypes.GetOrAdd(pageModel.GetType(), FindPageType));
            pageModel.Attach(page);
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            // Init comes before the binding, so the page first reads what Init has set.
            pageModel.Init(initData);
            page.BindingContext = pageModel;
            return page;
        }

        /// <summary>
        /// The page is named after the model without "Model": first in the model's namespace, else
        /// anywhere in the model's assembly.
        /// </summary>
        static Type FindPageType(Type pageModelType)
        {
            var name = pageModelType.Name.Replace("PageModel", "Page");
            var assembly = pageModelType.Assembly;
            Type[] all;
            try { all = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
            var pages = all.Where(t => t.Name == name && typeof(Page).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            return pages.FirstOrDefault(t => t.Namespace == pageModelType.Namespace) ?? pages.FirstOrDefault()
                ?? throw new InvalidOperationException($"FreshPageModelResolver: no page {name} for {pageModelType.FullName}");
        }
    }
}
