/*
 * Turns named value getters into providers that push their current value to registered callbacks
 * each time Update runs. A subclass registers getters in InitialiseDataDelegates through
 * CreateDataDelegate, and consumers attach callbacks through RegisterDataReceiver. These can
 * happen in either order, because a receiver for an unknown name creates a placeholder that a
 * later CreateDataDelegate replaces while keeping its receivers. Suspend and Resume turn whole
 * updates off and on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class DataDelegate {
    public interface IDataProvider {
        void Update();
    }
    /// <summary>
    /// Holds one getter and its receivers; the receiver list can be handed over to a replacement
    /// provider with the same name.
    /// </summary>
    public class DataProvider<T> : IDataProvider {
        private readonly string name;
        private readonly Func<T> data;
        private readonly bool isStaticData;
        private readonly T staticData;
        private readonly List<Action<T>> receivers;
        private readonly DataDelegate dataDelegateSource;

        public List<Action<T>> Receivers => receivers;

        public DataProvider(
            string delegateName,
            Func<T> dataProvider,
            DataDelegate sourceDataDelegate,
            bool isStatic = false,
            List<Action<T>> receiverList = null) {
            name = delegateName;
            data = dataProvider;
            dataDelegateSource = sourceDataDelegate;
            isStaticData = isStatic;
            if (isStatic) {
                staticData = data();
            }
            if(receiverList == null) {
                receivers = new List<Action<T>>();
                return;
            }
            receivers = receiverList;
        }
        public void AddReceiver(Action<T> receiver) {
            receivers.Add(receiver);
        }
        /// <summary>
        /// A failing getter is logged and its receivers still get default(T). Each receiver runs in
        /// its own try, so one failure does not stop the rest.
        /// </summary>
        void IDataProvider.Update() {
            T result = default(T);
            if (!isStaticData) {
                try {
                    result = data();
                } catch (Exception e) {
                    Debug.LogError($"Data delegate \"{dataDelegateSource.GetType().Name}\" value for \"{name}\" of type \"{typeof(T).Name}\" failed with error: {e}");
                }
            } else {
                result = staticData;
            }

            for (int index = 0; index < receivers.Count; index++) {
                try {
                    receivers[index](result);
                } catch (Exception e) {
                    Debug.LogError($"Data delegate \"{dataDelegateSource.GetType().Name}\" receiver for \"{name}\" of type \"{typeof(T).Name}\" failed with error: {e}");
                }
            }
        }
    }
    readonly Dictionary<string, IDataProvider> dataDelegates = new Dictionary<string, IDataProvider>(StringComparer.Ordinal);
    /// <summary>
    /// A flat copy of the dictionary's values, rebuilt after every change so that Update can walk a
    /// list.
    /// </summary>
    private readonly List<IDataProvider> cachedDataProviders = new List<IDataProvider>(32);
    private bool suspended;

    public abstract void InitialiseDataDelegates();

    public void Suspend() {
        this.suspended = true;
    }

    public void Resume() {
        this.suspended = false;
    }

    private void UpdateDataProviderCache() {
        cachedDataProviders.Clear();
        cachedDataProviders.AddRange(dataDelegates.Values);
    }
    /// <summary>
    /// For static data the getter runs once here and is swapped for a closure over its result, so
    /// the constructor's own call returns that same value. A name that already exists is replaced
    /// with its receivers kept, and T must match the type the name was first created with.
    /// </summary>
    protected void CreateDataDelegate<T>(string name, Func<T> data, bool isStatic = false) {

        if(isStatic) {
            var staticData = data();
            data = () => staticData;
        }

        IDataProvider provider;
        if (!dataDelegates.TryGetValue(name, out provider)) {
            provider = new DataProvider<T>(name, data, this, isStatic);
            dataDelegates.Add(name, provider);
        } else {
            var providerT = (provider as DataProvider<T>);
            dataDelegates[name] = new DataProvider<T>(name, data, this, isStatic, providerT.Receivers);
        }
        UpdateDataProviderCache();
    }
    /// <summary>
    /// An unknown name gets a placeholder that sends default(T) until CreateDataDelegate supplies
    /// the real getter.
    /// </summary>
    public void RegisterDataReceiver<T>(string dataName, Action<T> receiver) {

        IDataProvider provider;
        if (!dataDelegates.TryGetValue(dataName, out provider)) {
            CreateDataDelegate<T>(dataName, () => default(T));
            provider = dataDelegates[dataName];
        }

        (provider as DataProvider<T>).AddReceiver(receiver);
        UpdateDataProviderCache();
    }
    public void Update() {
        // While suspended, neither OnPreUpdate nor any provider runs.
        if (this.suspended) { return; }

        this.OnPreUpdate();

        for (int index = 0; index < cachedDataProviders.Count; index++) {
            cachedDataProviders[index].Update();
        }
    }

    /// <summary>
    /// Called during Update, before dispatching delegate information.
    /// </summary>
    protected virtual void OnPreUpdate() { }
}
