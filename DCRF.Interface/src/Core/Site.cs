/*
 * Hosts components obtained from a broker and routes service calls to them. AddComponent loads a
 * component, rejects platform mismatches and sets its handle. It raises ComponentLoaded, then
 * sites the component through addComponent, which runs InitProperties, InitEvents and
 * InitComponent. After that it raises ComponentAdded and calls StartupConstructor. A call goes
 * through validateComponentCall, which finds the component and checks the service name, and then
 * through innerProcessRequest. innerProcessRequest updates the owning site's LastOperationTime and
 * wraps the call in PreComponentCall, ExceptionOccured and PostComponentCall. findComponent
 * searches the helper, then this site's table, then each parent Site. A child site takes its
 * parent's broker and builds its global properties over the parent's.
 */
using System;
using System.Collections;
using System.Threading;
using DCRF.Interface.Collection;
using DCRF.Interface.Primitive;
using DCRF.Interface.Helper;

namespace DCRF.Interface.Core
{
    public class Site : ISite
    {
        public event SiteEventDelegate ComponentLoaded;
        /// <summary>
        /// AddingComponent and DeletingComponent pass handled by ref; setting it true makes the
        /// site skip its own add or delete.
        /// </summary>
        public event SiteActionEventDelegate AddingComponent;
        public event SiteEventDelegate ComponentAdded;
        public event SiteActionEventDelegate DeletingComponent;
        public event SiteEventDelegate ComponentDeleted;
        public event PreComponentCallEventDelegate PreComponentCall;
        public event PostComponentCallEventDelegate PostComponentCall;
        /// <summary>
        /// Raised on failures inside component init and service calls; the handler reports through
        /// its out flag whether the exception should be rethrown.
        /// </summary>
        public event SiteExceptionDelegate ExceptionOccured;

        private PropertyCollection globalProperties = null;
        private EventCollection globalEvents = null;
        private SitedComponentsInfo sitedComponentsInfo = new SitedComponentsInfo();
        private IComponentBroker componentBroker = null;
        private ISite _parent = null;
        private PlatformType platform = PlatformType.Neutral;
        
        
        public ISite Parent
        {
            get
            {
                return _parent;
            }
        }

        public Site(IComponentBroker broker)
        {
            construct(broker, PlatformType.Neutral, null, null);
        }

        public Site(IComponentBroker broker, PlatformType platform)
        {
            construct(broker, platform, null, null);
        }

        public Site(IComponentBroker broker, PlatformType platform, ISite parent)
        {
            construct(broker, platform, parent, null);
        }

        public Site(IComponentBroker broker, PlatformType platform, ISite parent, IComponent propertiesParent)
        {
            construct(broker, platform, parent, propertiesParent);
        }

        /// <summary>
        /// An explicit broker wins over the parent's. Global properties are built over
        /// propertiesParent's Properties if given, else the parent's GlobalProperties, else start
        /// empty.
        /// </summary>
        private void construct(IComponentBroker broker, PlatformType platform, ISite parent, IComponent propertiesParent)
        {
            this.platform = platform;
            if (parent != null)
            {
                this.componentBroker = parent.ComponentBroker;
                _parent = parent;
            }

            if (broker != null)
                this.componentBroker = broker;

            if (propertiesParent != null)
            {
                this.globalProperties = new PropertyCollection(propertiesParent.Properties);
            }
            else
                if (parent != null)
                {
                    this.globalProperties = new PropertyCollection(parent.GlobalProperties);
                }
                else
                {
                    this.globalProperties = new PropertyCollection();
                }
            this.globalEvents = new EventCollection(this);
        }

        public int Count
        {
            get
            {
                return this.sitedComponentsInfo.Count;
            }
        }

        public PlatformType Platform
        {
            get
            {
                return this.platform;
            }
        }

        public PropertyCollection GlobalProperties
        {
            get
            {
                return globalProperties;
            }
        }

        public EventCollection GlobalEvents
        {
            get
            {
                return globalEvents;
            }
        }

        public CID[] ComponentIDs
        {
            get
            {
                return this.sitedComponentsInfo.ComponentIDs;
            }
        }

        public IComponentBroker ComponentBroker
        {
            get
            {
                return componentBroker;
            }
        }

        public virtual CID AddComponent(CID handle, params object[] constructorArgs)
        {
            IComponent comp = null;

            // An existing entry is returned only when it is SingleInstance; a MultipleInstance
            // entry falls through and a new instance is loaded.
            if (sitedComponentsInfo[handle] != null)
            {
                comp = sitedComponentsInfo[handle].RuntimeObject;
                if (comp.Type == ComponentType.SingleInstance)
                {
                    DCRFHelper.GetInstance().SetComponentRuntimeHandle(comp.ComponentInfo.ComponentHandle, comp);
                    return comp.ComponentInfo.ComponentHandle;
                }
            }
           
            if (AddingComponent != null)
            {
                bool handled = false;
                this.AddingComponent(this, handle, null, ref handled);
                
                // A handled add creates nothing and returns null; the keyed
                // ProcessComponentRequest turns that null into an exception.
                if (handled)
                {
                    return null;
                }
            }

            comp = this.ComponentBroker.LoadComponent(handle);

            // A component is rejected only when the site and component are both non-Neutral and
            // differ, so a Neutral site or a Neutral component is always accepted. The broker
            // disposes of the rejected component before the throw.
            if (Platform != PlatformType.Neutral && comp.Platform != PlatformType.Neutral)
            {
                if (Platform != comp.Platform)
                {
                    ComponentBroker.DisposeComponent(comp);
                    throw new Exception("Cannot add a component from an incompatible paltform");
                }
            }

            // The caller's handle becomes the component's own handle, so addComponent and later
            // lookups use the same CID.
            comp.ComponentInfo.ComponentHandle = handle;
            DCRFHelper.GetInstance().SetComponentRuntimeHandle(comp.ComponentInfo.ComponentHandle, comp);

            if (this.ComponentLoaded != null)
            {
                this.ComponentLoaded(this, comp);
            }
            DCRFHelper.GetInstance().SetComponentRuntimeHandle(handle, comp);
            CID compHandle = this.addComponent(comp);

            if (this.ComponentAdded != null)
            {
                this.ComponentAdded(this, comp);
            }
            
            comp.StartupConstructor(constructorArgs);
            return compHandle;
        }

        /// <summary>
        /// The component is sited and entered in the table before its init hooks run, so those
        /// hooks can already use Site and the site's lookups.
        /// </summary>
        protected virtual CID addComponent(IComponent comp)
        {
            comp.Site = this;
            CID handle = comp.ComponentInfo.ComponentHandle;
            this.sitedComponentsInfo.AddComponent(comp, handle);
            // Also refreshed on each call in innerProcessRequest.
            this.sitedComponentsInfo[handle].LastOperationTime = DateTime.Now;
            
            try
            {
                comp.InitProperties();
                comp.InitEvents();
                comp.InitComponent();
            }
            catch (Exception ex)
            {
                // With no handler the exception is rethrown; a handler may swallow it, which leaves
                // the component sited. A rethrown failure first deletes the component.
                bool retrow = ExceptionOccured == null;
                if (ExceptionOccured != null)
                {
                    try
                    {

                        ExceptionOccured(this, ex, out retrow);
                    }
                    catch
                    {
                        // If the handler itself throws, the original exception is rethrown in
                        // place of the handler's.
                        throw ex;
                    }
                }

                if (retrow)
                {
                    this.deleteComponent(comp, handle);
                    throw ex;
                }
            }


            DCRFHelper.GetInstance().SetComponentRuntimeHandle(handle, comp);
            return handle;
        }
        /// <summary>
        /// Removes the table entry, clears both handles and detaches the site before
        /// ComponentDeleted is raised. Only then does the broker dispose of the component, so
        /// handlers still get a live object.
        /// </summary>
        protected virtual void deleteComponent(IComponent comp, CID handle)
        {
            this.sitedComponentsInfo.DeleteComponent(comp);
            DCRFHelper.GetInstance().SetComponentRuntimeHandle(handle, null);
            DCRFHelper.GetInstance().SetComponentRuntimeHandle(comp.ComponentInfo.ComponentHandle, null);
            comp.Site = null;

            if (this.ComponentDeleted != null)
            {
                this.ComponentDeleted(this, comp);
            }

            ComponentBroker.DisposeComponent(comp);
        }

        public virtual void DeleteComponent(CID handle)
        {
            // Looked up first so that a DeletingComponent handler receives the component, or null
            // if none is found, and can claim even a delete of a missing handle.
            IComponent component = this.findComponent(handle);

            if (DeletingComponent != null)
            {
                bool handled = false;
                this.DeletingComponent(this, handle, component, ref handled);
                if (handled)
                {
                    return;
                }
            }

            if (component == null)
                throw new Exception("Cannot find component to delete");
            this.deleteComponent(component, handle);
        }

        /// <summary>
        /// Tries the helper's runtime-handle lookup first. On a miss it tries this site's table and
        /// records the result with the helper, so the next lookup succeeds at once. It then walks
        /// up the parents, but only while each parent is a concrete Site. It returns null if
        /// nothing matches.
        /// </summary>
        protected virtual IComponent findComponent(CID handle)
        {
            IComponent compOut = DCRFHelper.GetInstance().GetComponentByRuntimeHandle(handle);
            if (compOut != null)
                return compOut;

            SitedComponentInfo sInfo = this.sitedComponentsInfo[handle];
            if (sInfo != null)
            {
                DCRFHelper.GetInstance().SetComponentRuntimeHandle(handle, sInfo.RuntimeObject);
                return sInfo.RuntimeObject;
            }

            if (Parent != null && Parent is Site)
                return ((Site)Parent).findComponent(handle);
            return null;
        }

        public virtual object ProcessComponentRequest(CID handle, string serviceName, params object[] args)
        {

            IComponent comp = this.validateComponentCall(handle, serviceName);

            return this.innerProcessRequest(handle, serviceName, args, comp);
            
            
        }

        /// <summary>
        /// A key already in the table reuses its component and ignores the handle argument. An
        /// unknown key creates a new component from the handle and ties the key to it. Either path
        /// requires a MultipleInstance component.
        /// </summary>
        public virtual object ProcessComponentRequest(string key, CID handle, string serviceName, params object[] args)
        {
            SitedComponentInfo siteIndex = this.sitedComponentsInfo[key];
            IComponent comp = null;
            if (siteIndex != null)
            {
                comp = this.validateComponentCall(siteIndex.ComponentID, serviceName);
                if ((comp == null) || (comp.Type != ComponentType.MultipleInstance))
                {
                    throw new Exception("Invalid call");
                }
                
                return this.innerProcessRequest(siteIndex.ComponentID, serviceName, args, comp);
            }
            handle = this.AddComponent(handle, new object[0]);
            if (handle == null)
            {
                throw new Exception("Site cannot create more components");
            }
            this.sitedComponentsInfo.SetComponentKey(handle, key);
            comp = findComponent(handle);
            if (comp.Type != ComponentType.MultipleInstance)
            {
                throw new Exception("Invalid call");
            }
            return this.innerProcessRequest(handle, serviceName, args, comp);
        }

        /// <summary>
        /// Lookup and service checks run on the caller's thread, so their exceptions reach the
        /// caller. The call itself runs on a thread-pool thread, this method returns null at once,
        /// and the callback later gets the result with the original tag.
        /// </summary>
        public virtual object ProcessComponentRequest(CID handle, string serviceName, RequestCallbackDelegate callBack, object tag, params object[] args)
        {
            IComponent comp = this.validateComponentCall(handle, serviceName);
            ArrayList argsToPass = new ArrayList();
            argsToPass.Add(comp);
            argsToPass.Add(serviceName);
            argsToPass.Add(args);
            argsToPass.Add(callBack);
            argsToPass.Add(tag);

            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object state) {
                ArrayList data = state as ArrayList;
                IComponent requestedComponent = data[0] as IComponent;
                string serviceRequested = (string)data[1];
                object[] argsRequested = data[2] as object[];
                object retValue = null;
                try
                {
                    retValue = this.innerProcessRequest(handle, serviceName, args, comp);
                }
                catch
                {
                    // With no handler there is no caller to rethrow to on this thread, so the
                    // callback gets null.
                    if (ExceptionOccured != null)
                        throw;
                }
                RequestCallbackDelegate delg = argsToPass[3] as RequestCallbackDelegate;
                object originalTag = argsToPass[4];
                // Runs on the pool thread, and receives null if the call failed with no
                // ExceptionOccured handler.
                delg(this, requestedComponent, originalTag, retValue);
            }), argsToPass);

            return null;
        }

        /// <summary>
        /// Throws if the handle does not resolve or the component's Services list has no exact,
        /// case-sensitive match for serviceName.
        /// </summary>
        private IComponent validateComponentCall(CID handle, string serviceName)
        {
            IComponent component = this.findComponent(handle);
            if (component == null)
            {
                throw new Exception("Cannot find component. ID:" + handle.Identifier + " version:" + handle.ComponentVersion.ToString());
            }
            else
            {
                bool hasService = Array.Exists(component.Services,delegate(string item)
                    {
                        return item == serviceName;
                    });

                if (!hasService)
                {
                    throw new Exception("The component " + handle.ToString() + " does not support " + serviceName + " service.");
                }
            }

            return component;
        }

        protected virtual object innerProcessRequest(CID handle, string serviceName, object[] args, IComponent comp)
        {
            // The component's own site holds its info; a component found through a parent site is
            // not in this site's table.
            Site owner = comp.Site as Site;
            if (owner != null)
                owner.GetSitedComponentInfo(comp).LastOperationTime = DateTime.Now;
            // A handled pre-call returns newRet directly, so the component is never called and
            // PostComponentCall is skipped.
            if (PreComponentCall != null)
            {
                bool handled = false;
                object newRet = null;
                this.PreComponentCall(this, comp, serviceName, args, out newRet, out handled);
                if (handled)
                {
                    return newRet;
                }
            }

            object retValue = null;
            try
            {
                retValue = comp.ProcessRequest(serviceName, args);
            }
            catch (Exception ex)
            {
                // With no handler the exception is rethrown. If a handler does not ask to rethrow,
                // the call returns null and PostComponentCall still runs.
                bool retrow = ExceptionOccured == null;
                if (ExceptionOccured != null)
                {
                    try
                    {

                        ExceptionOccured(this, ex, out retrow);
                    }
                    catch(Exception newEx)
                    {
                        // An exception thrown by the handler propagates in place of the
                        // component's.
                        throw newEx;
                    }
                }

                if (retrow)
                    throw ex;
            }
            // The handler receives the result by ref and may replace what the caller gets.
            if (PostComponentCall != null)
            {
                this.PostComponentCall(this, comp, serviceName, args, ref retValue);
            }
            
            return retValue;
        }

        /// <summary>
        /// findComponent returns null for an unknown handle, so these accessors need a handle that
        /// resolves.
        /// </summary>
        public virtual PropertyCollection GetComponentProperties(CID handle)
        {
            IComponent component = this.findComponent(handle);
            return component.Properties;
        }

        public virtual EventCollection GetComponentEvents(CID handle)
        {
            IComponent component = this.findComponent(handle);
            return component.Events;
        }

        public virtual ComponentInfo GetComponentInfo(CID handle)
        {
            IComponent component = this.findComponent(handle);
            return component.ComponentInfo;
        }

        /// <summary>
        /// Reads only this site's table; a component sited elsewhere is not found here.
        /// </summary>
        public SitedComponentInfo GetSitedComponentInfo(IComponent comp)
        {
            return sitedComponentsInfo[comp];
        }

        public SitedComponentInfo GetSitedComponentInfo(CID id)
        {
            return sitedComponentsInfo[id];
        }

        public virtual void Dispose()
        {
           
        }
    }
}
