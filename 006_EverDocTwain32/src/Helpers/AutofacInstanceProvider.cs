/*
 * Plugs an Autofac lifetime scope into WCF so that service instances are resolved from the
 * container instead of being built by WCF. When WCF applies dispatch behaviors,
 * AutofacServiceBehavior walks each channel dispatcher's endpoints and installs an
 * AutofacInstanceProvider that holds the same scope and the service type. WCF then calls
 * GetInstance to resolve an instance, and ReleaseInstance to dispose it if it is disposable. The
 * behavior has to be in the host description before the host opens.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System;
using System.Linq;
using Autofac;
using ServiceDescription = System.ServiceModel.Description.ServiceDescription;
using ServiceEndpoint = System.ServiceModel.Description.ServiceEndpoint;
using ServiceHostBase = System.ServiceModel.ServiceHostBase;

namespace EverDocTwain32.Helpers
{
    // Custom WCF Instance Provider using Autofac
    public sealed class AutofacInstanceProvider : IInstanceProvider
    {
        /// <summary>
        /// The same scope is handed to every provider the behavior creates.
        /// </summary>
        private readonly ILifetimeScope _lifetimeScope;
        /// <summary>
        /// Comes from the service description, so it is the concrete service type, not the contract
        /// interface.
        /// </summary>
        private readonly Type _serviceType;

        public AutofacInstanceProvider(ILifetimeScope lifetimeScope, Type serviceType)
        {
            _lifetimeScope = lifetimeScope;
            _serviceType = serviceType;
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            return _lifetimeScope.Resolve(_serviceType); // Resolve from Autofac container
        }

        /// <summary>
        /// The message is ignored, so both overloads resolve the same way.
        /// </summary>
        public object GetInstance(InstanceContext instanceContext, Message message) => GetInstance(instanceContext);
        

        /// <summary>
        /// The service is registered externally owned, so the container keeps no reference to it and
        /// it is disposed here, which ends its TWAIN session.
        /// </summary>
        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            (instance as IDisposable)?.Dispose();
        }
    }
    
    // Custom WCF Service Host Behavior to use Autofac
    public sealed class AutofacServiceBehavior : System.ServiceModel.Description.IServiceBehavior
    {
        private readonly ILifetimeScope _lifetimeScope;

        public AutofacServiceBehavior(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;
        }

        public void ApplyDispatchBehavior(
            ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase)
        {
            // OfType skips dispatchers that are not ChannelDispatcher, since only that type
            // exposes Endpoints.
            foreach (var dispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>())
            {
                foreach (var endpointDispatcher in dispatcher.Endpoints)
                {
                    // Replaces any provider already set, giving each endpoint its own provider
                    // over the shared scope.
                    endpointDispatcher.DispatchRuntime.InstanceProvider =
                        new AutofacInstanceProvider(_lifetimeScope,
                            serviceDescription.ServiceType); // Link Autofac to WCF
                }
            }
        }

        /// <summary>
        /// Adds no binding parameters, and Validate below performs no checks.
        /// </summary>
        public void AddBindingParameters(
            ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase,
            System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints,
            BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
