/*
 * Lets a UserInterfaceObject push selected property values onto named ViewControls. Bind maps a
 * name to a view control. Link pairs a binding with a property name and builds a PropertyLink
 * whose reflection-made delegates copy the UI object's value into the view control's same-named
 * property whenever the two differ. Links are stored in a dictionary keyed "name.property" and
 * mirrored into parallel arrays, so the update pass can loop by index. Updates run on demand
 * through ForcePropertyLinkUpdate, or every 50 ms once StartPropertyLinkUpdates is called.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;


public class ViewControlToUserInterfaceBinder : MonoBehaviourBase
{
    #region Fields
    /// <summary>
    /// InvokeRepeating, IsInvoking and CancelInvoke find the method by this string, so it must
    /// match UpdatePropertyLinks exactly.
    /// </summary>
    private const string updateLinksMethodName = "UpdatePropertyLinks";

    /// <summary>
    /// Keys are compared ordinally and case-sensitively, so "Bar" and "bar" are separate bindings.
    /// </summary>
    private Dictionary<string, ViewControl> bindings = new Dictionary<string, ViewControl>(StringComparer.Ordinal);


    private Dictionary<string, PropertyLink> propertyLinks = new Dictionary<string, PropertyLink>();
    /// <summary>
    /// Parallel copies of propertyLinks, kept in sync by UpdateLinkArray; index i in both arrays
    /// refers to the same link.
    /// </summary>
    private string[] propertyLinkNames = new string[0];
    private PropertyLink[] propertyLinkArray = new PropertyLink[0];
    #endregion




    #region Setup
    private void UpdateLinkArray()
    {
        // The arrays are reallocated only when the count changes and are otherwise overwritten in
        // place, in the dictionary's enumeration order.
        if (propertyLinkNames.Length != propertyLinks.Count)
        {
            propertyLinkNames = new string[propertyLinks.Count];
            propertyLinkArray = new PropertyLink[propertyLinks.Count];
        }


        int i = 0;
        foreach (KeyValuePair<string, PropertyLink> kvp in propertyLinks)
        {
            propertyLinkNames[i] = kvp.Key;
            propertyLinkArray[i] = kvp.Value;
            ++i;
        }
    }
    #endregion




    #region Public methods
    /// <summary>
    /// Reuses the binder already on the UI object's GameObject or adds one. If the name is already
    /// bound, it keeps its first view control, and the binder is returned either way.
    /// </summary>
    public static ViewControlToUserInterfaceBinder CreateBinding(string name, ViewControl viewControl, UserInterfaceObject uiObject)
    {
        ViewControlToUserInterfaceBinder propLinker = uiObject.GetComponent<ViewControlToUserInterfaceBinder>();
        if (propLinker == null)
            propLinker = uiObject.gameObject.AddComponent<ViewControlToUserInterfaceBinder>();

        if (propLinker.bindings.ContainsKey(name) == false)
            propLinker.Bind(name, viewControl);

        return propLinker;
    }


    public void Bind(string name, ViewControl viewControl)
    {
        // A duplicate name is ignored, not replaced.
        if (bindings.ContainsKey(name) == false)
            bindings.Add(name, viewControl);
    }
    /// <summary>
    /// Removes the binding and every link keyed name plus one further segment. For example,
    /// Unbind("bar") drops "bar.Value" but keeps "barX.Value" and "bar.Value.Sub". Unknown names
    /// change nothing, and the arrays are resynced afterwards.
    /// </summary>
    public void Unbind(string name)
    {
        bindings.Remove(name);
        string prefix = name + ".";
        foreach (string key in propertyLinks.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal) && k.IndexOf('.', prefix.Length) < 0).ToList())
            propertyLinks.Remove(key);
        UpdateLinkArray();
    }


    /// <summary>
    /// Throws when the name is missing; the cast throws if the bound control is not a T.
    /// </summary>
    public T GetBinding<T>(string name) where T : ViewControl
    {
        if (bindings.ContainsKey(name))
            return (T)bindings[name];
        else
            throw new Exception("Binding " + name + " does not exist!");
    }
    public ViewControl GetBinding(string name)
    {
        if (bindings.ContainsKey(name))
            return bindings[name];
        else
            throw new Exception("Binding " + name + " does not exist!");
    }


    /// <summary>
    /// Needs an existing binding, and the source is the UserInterfaceObject on this GameObject. A
    /// repeated name and property pair keeps its first link. If either side lacks the property, the
    /// reflection lookup returns null and the call throws.
    /// </summary>
    public void Link(string name, string propertyName)
    {
        if (bindings.ContainsKey(name) == false)
            throw new Exception("Binding " + name + " does not exist to create link!");

        string combined = name + "." + propertyName;

        if (propertyLinks.ContainsKey(combined) == false)
        {
            UserInterfaceObject source = GetComponent<UserInterfaceObject>();
            ViewControl target = bindings[name];

            PropertyLink propLink = new PropertyLink();
            propLink.Initialise<UserInterfaceObject, ViewControl>(propertyName, source, target);

            propertyLinks.Add(combined, propLink);
        }

        UpdateLinkArray();
    }
    #endregion




    #region Update methods
    private void Start()
    {

    }

    private void UpdatePropertyLinks()
    {
        // The loop bound uses the names array, which UpdateLinkArray keeps the same length as
        // propertyLinkArray.
        for (int i = 0; i < propertyLinkNames.Length; ++i)
        {
            propertyLinkArray[i].LinkStore.Update();
        }
    }


    public void ForcePropertyLinkUpdate()
    {
        UpdatePropertyLinks();
    }


    public void StartPropertyLinkUpdates()
    {
        // The guard stops a second call from scheduling a duplicate repeat. The first run comes
        // after 1 ms, then one every 0.05 s, which is 20 per second.
        if (!IsInvoking(updateLinksMethodName))
            InvokeRepeating(updateLinksMethodName, 0.001f, 50.0f / 1000.0f);
    }
    public void StopPropertyLinkUpdates()
    {
        if (IsInvoking(updateLinksMethodName))
            CancelInvoke(updateLinksMethodName);
    }
    #endregion




    #region Helper Classes
    /// <summary>
    /// Wraps a type-erased ILinkStorer so that links of different property types can share one
    /// collection.
    /// </summary>
    public class PropertyLink
    {
        public interface ILinkStorer { void Update(); }
        /// <summary>
        /// T is the property type, X the source type and Z the target type. CreateDelegate binds
        /// each accessor to its instance once, so later updates call the accessors directly.
        /// </summary>
        public class LinkStorer<T, X, Z> : ILinkStorer
        {
            private Func<T> getSourceValue;
            private Func<T> getTargetValue;
            private Action<T> setTargetValue;


            public LinkStorer(string name, X source, Z target)
            {
                Type sourceType = source.GetType();
                Type targetType = target.GetType();

                // GetGetMethod and GetSetMethod return only public accessors. A missing property
                // or missing public setter leads to an exception here or in CreateDelegate, as
                // does a property whose type is not T.
                MethodInfo getSource = sourceType.GetProperty(name, (BindingFlags.Public | BindingFlags.Instance)).GetGetMethod();
                MethodInfo getTarget = targetType.GetProperty(name, (BindingFlags.Public | BindingFlags.Instance)).GetGetMethod();
                MethodInfo setTarget = targetType.GetProperty(name, (BindingFlags.Public | BindingFlags.Instance)).GetSetMethod();

                getSourceValue = (Func<T>)Delegate.CreateDelegate(/* delegate type to create */ typeof(Func<T>), /* instance on which we invoke the method */ source, /* method to call, wrapped around that instance */ getSource);
                getTargetValue = (Func<T>)Delegate.CreateDelegate(typeof(Func<T>), target, getTarget);
                setTargetValue = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), target, setTarget);
            }


            private T Source
            {
                get { return getSourceValue(); }
            }
            private T Target
            {
                get { return getTargetValue(); }
                set { setTargetValue(value); }
            }


            /// <summary>
            /// Writes only on a difference: a source of 5 and a target of 3 sets the target to 5. A
            /// null target value makes Equals throw.
            /// </summary>
            public void Update()
            {
                if (Target.Equals(Source) == false)
                    Target = Source;
            }
        }
        private ILinkStorer linkStore;


        public void Initialise<T, X, Z>(string propertyName, X source, Z target)
        {
            linkStore = new LinkStorer<T, X, Z>(propertyName, source, target);
        }
        /// <summary>
        /// Takes T from the runtime source getter's return type while X and Z stay the static
        /// types; Activator then calls the matching constructor.
        /// </summary>
        public void Initialise<X, Z>(string propertyName, X source, Z target)
        {
            Type propType = source.GetType().GetProperty(propertyName).GetGetMethod().ReturnType;
            Type storerType = typeof(LinkStorer<,,>).MakeGenericType(propType, typeof(X), typeof(Z));

            linkStore = (ILinkStorer)Activator.CreateInstance(storerType, new object[] { propertyName, source, target });
        }
        /// <summary>
        /// Same as above, but the runtime types of the source and target are used for X and Z too.
        /// </summary>
        public void Initialise(string propertyName, object source, object target)
        {
            Type propType = source.GetType().GetProperty(propertyName).GetGetMethod().ReturnType;
            Type sourceType = source.GetType();
            Type targetType = target.GetType();
            Type storerType = typeof(LinkStorer<,,>).MakeGenericType(propType, sourceType, targetType);

            linkStore = (ILinkStorer)Activator.CreateInstance(storerType, new object[] { propertyName, source, target });
        }


        public ILinkStorer LinkStore
        {
            get { return linkStore; }
        }
    }
    #endregion
}
