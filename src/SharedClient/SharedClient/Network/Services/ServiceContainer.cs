/*
 * Static service locator over an Autofac container; Container must be assigned before either
 * Resolve overload is called.
 */
using Autofac;

namespace SharedClient
{
    public static class App
    {
        public static IContainer Container { get; set; }


        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        public static T Resolve<T>(NamedParameter param)
        {
            return Container.Resolve<T>(param);
        }
    }
}
