/*
 * Builds a Prism registry over a fresh Unity container and lets CommonModule register its types
 * into it. The test then checks that both service interfaces resolve to one shared instance each.
 * The other test classes call Registry too, so each test gets its own set of services.
 */
using AdvanceGuardCommon;
using AdvanceGuardCommon.Services.GalvazaApi;
using AdvanceGuardCommon.Services.VxApi;
using Prism.Unity.Ioc;
using Unity;
using Xunit;

namespace AdvanceGuardCommon.Tests
{
    public class CommonModuleTests
    {
        /// <summary>
        /// The services registered by the module, in the Unity-backed registry the plug-in uses.
        /// </summary>
        internal static UnityContainerExtension Registry()
        {
            var registry = new UnityContainerExtension(new UnityContainer());
            new CommonModule().RegisterTypes(registry);
            return registry;
        }

        [Fact]
        public void RegisterTypesRegistersBothServicesAsSingletons()
        {
            var registry = Registry();

            var galvaza = registry.Resolve(typeof(IGalvazaApiSvc));
            var vx = registry.Resolve(typeof(IVxApiSvc));

            Assert.IsAssignableFrom<IGalvazaApiSvc>(galvaza);
            Assert.IsAssignableFrom<IVxApiSvc>(vx);
            // A second resolve must return the very same object, which holds only for singleton
            // registrations; a transient registration would fail here.
            Assert.Same(galvaza, registry.Resolve(typeof(IGalvazaApiSvc)));
            Assert.Same(vx, registry.Resolve(typeof(IVxApiSvc)));
        }
    }
}
