// Stand-in for Microsoft.Maui.Hosting (headless, see README): the app builder the headless device starts from.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string alias = null);
    }

    public sealed class MauiAppBuilder
    {
        sealed class Fonts : IFontCollection
        {
            public readonly Dictionary<string, string> Map = new();
            public IFontCollection AddFont(string filename, string alias = null) { Map[alias ?? Path.GetFileNameWithoutExtension(filename)] = filename; return this; }
        }

        readonly Fonts _fonts = new();
        internal Func<Application> AppFactory;
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configureDelegate)
        {
            configureDelegate?.Invoke(_fonts);
            return this;
        }

        public MauiApp Build() => new MauiApp(AppFactory, _fonts.Map);
    }

    public sealed class MauiApp : IServiceProvider
    {
        readonly Func<Application> _factory;
        internal MauiApp(Func<Application> factory, IReadOnlyDictionary<string, string> fonts) { _factory = factory; Fonts = fonts; }
        /// <summary>
        /// useDefaults is ignored here; MAUI uses it to register its default services.
        /// </summary>
        public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new MauiAppBuilder();
        public IServiceProvider Services => this;
        public IReadOnlyDictionary<string, string> Fonts { get; }
        public object GetService(Type serviceType) =>
            serviceType == typeof(IApplication) || serviceType == typeof(Application) ? CreateApplication() : null;

        public Application CreateApplication()
        {
            if (_factory == null) throw new InvalidOperationException("UseMauiApp<TApp>() was not called");
            return _factory();
        }
    }

    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application, new()
        {
            builder.AppFactory = () => new TApp();
            return builder;
        }

        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder, Func<IServiceProvider, TApp> implementationFactory) where TApp : Application
        {
            // The factory gets null instead of the app's service provider, which MAUI passes in.
            builder.AppFactory = () => implementationFactory(null);
            return builder;
        }
    }
}
