/*
 * Base class for hosted components, supplying defaults that a site relies on. A site assigns Site,
 * which runs OnBeforeSiteChange and OnSiteChanged around the change. It then calls InitProperties,
 * InitEvents and InitComponent in that order, and finally StartupConstructor with the caller's
 * arguments. Service calls enter through ProcessRequest, which hands off to ComponentHelper. The
 * service list is worked out on first use and then cached.
 */
using System;
using DCRF.Interface.Primitive;
using DCRF.Interface.Collection;
using DCRF.Interface.Helper;


namespace DCRF.Interface.Core
{
    public abstract class ComponentBase : MarshalByRefObject, IComponent, IDisposable
    {        
        private string[] _supportedServices = null;
        private ISite _site = null;
        private PropertyCollection _properties = new PropertyCollection();
        /// <summary>
        /// Stays null unless a subclass calls the protected InitEvents overload, so Events may be
        /// null.
        /// </summary>
        private EventCollection _events = null;

        public abstract ComponentInfo ComponentInfo { get; }

        public virtual CID[] ReferencedComponents
        {
            get
            {
                return new CID[0];
            }
        }
        public virtual PlatformType Platform
        {
            get
            {
                return PlatformType.Neutral;
            }

        }

        public string[] Services
        {
            get
            {
                if (_supportedServices == null)
                {
                    // Worked out on the first read and kept; it is never reset afterwards.
                    _supportedServices = ComponentHelper.ExtractComponentServices(this);
                }

                return _supportedServices;
            }
        }

        public ISite Site
        {
            get
            {
                return _site;
            }
            set
            {
                
                // OnBeforeSiteChange still sees the old site, and OnSiteChanged sees the new one.
                // Setting the site to null on deletion also runs both hooks.
                OnBeforeSiteChange();
                _site = value;
                OnSiteChanged();
            }
        }




        public PropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

        public EventCollection Events
        {
            get
            {
                return _events;
            }
        }

        public virtual ComponentType Type
        {
            get
            {
                // Site reuses an existing instance only for SingleInstance, and its keyed request
                // path accepts only MultipleInstance.
                return ComponentType.MultipleInstance;
            }
        }

        public virtual void InitComponent()
        {
            
        }

        public virtual void InitProperties()
        {
        }

        public virtual void InitEvents()
        {
           
        }

        /// <summary>
        /// Subclasses call this from InitEvents to create the event collection with the given event
        /// names.
        /// </summary>
        protected void InitEvents(System.Collections.Generic.List<string> supported)
        {
            _events = new EventCollection(this);
            _events.SupportedEvents = supported;
        }

        protected virtual void OnSiteChanged()
        {

        }

        protected virtual void OnBeforeSiteChange()
        {

        }

        public virtual void Dispose()
        {
            
        }

        /// <summary>
        /// Runs last in Site.AddComponent, after the init hooks and ComponentAdded, and receives
        /// the constructor arguments given to AddComponent.
        /// </summary>
        public virtual void StartupConstructor(params object[] args)
        {
            
        }


        public object ProcessRequest(string serviceName, params object[] args)
        {
            return ComponentHelper.ProcessRequest(this, serviceName, args);
        }

    }

}
