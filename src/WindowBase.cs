/*
 * Wraps one native UI window, identified by the uint handle in mWinHandle, in a managed object
 * whose properties, events, hierarchy, drag and drop, effect and tooltip calls nearly all forward
 * to UIManager or TooltipManager, keyed by that handle or by the object itself plus a property or
 * event ID. For custom controls, RegisterCustomDelegates uses reflection to find DesignerEditable
 * properties, builds typed getter and setter delegates, wraps UIImage and Color values as uint,
 * then registers the pair with UIManager and keeps it in a list. The constructor or Revive binds a
 * handle and creates fresh effect and delegate lists. Dispose, called directly or from the
 * finalizer, destroys the native window, clears that state, offers the object back to UIManager's
 * pool and adjusts finalization to match. Equality and hashing use only the handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

using Sims3.SimIFace;
#pragma warning disable 1591

namespace Sims3.UI
{
    /// <summary>
    /// Base for every managed window wrapper, holding little state of its own: the handle, the
    /// custom-property delegate list, the effect list and the init flag. Everything else lives on
    /// the UIManager side.
    /// </summary>
    public abstract class WindowBase : IDisposable, ITooltippable
    {
        /// <summary>
        /// A value of 0 marks the wrapper as disposed (see Disposed). Dispose(bool) sets it to 0,
        /// and only the constructor, Revive and the WinHandle setter set it again.
        /// </summary>
        protected uint mWinHandle = 0;

        /// <summary>
        /// Holds every getter and setter delegate given to
        /// UIManager.RegisterCustomControlDelegates, in get-then-set pairs, so the window keeps a
        /// reference to each for as long as this list lives. Dispose sets it to null.
        /// </summary>
        private List<Delegate> mCustomControlPropertyDelegates = null;

        internal uint WinHandle
        {
            get { return this.mWinHandle; }
            // Writes the raw handle only. Unlike Revive, it does not rebuild the effect list or
            // the delegate list.
            set { this.mWinHandle = value; }
        }
        /// <summary>
        /// Binds the wrapper to an existing native handle. The EffectsList takes this object so
        /// that its calls reach UIManager with the same window.
        /// </summary>
        protected internal WindowBase(uint winHandle)
        {
            this.mWinHandle = winHandle;

            this.mEffectList = new EffectsList(this);

            this.mCustomControlPropertyDelegates = new List<Delegate>();
        }

        /// <summary>
        /// Restores exactly the fields Dispose clears (handle, effect list, delegate list), so a
        /// disposed object can be bound to a new handle. mInitCalled and InitComplete are not
        /// touched here; Dispose already reset them to false and null.
        /// </summary>
        internal virtual void Revive(uint winHandle)
        {
            this.mWinHandle = winHandle;

            this.mEffectList = new EffectsList(this);

            this.mCustomControlPropertyDelegates = new List<Delegate>();
        }

        ~WindowBase()
        {
            // Passing true tells Dispose(bool) it runs from finalization, which changes whether
            // the object is re-registered for finalization after being pooled.
            Dispose(true);
        }

        #region Custom Controls

        /// <summary>
        /// Picks the private delegate type whose signature matches a property accessor of the given
        /// type: the Get variant for a getter, the Set variant for a setter. Matching is by exact
        /// Type equality, so enums, nullable types and subclasses fall through to null. For
        /// example, (typeof(int), true) gives GetDelegateInt32 and (typeof(Color), false) gives
        /// SetDelegateColor.
        /// </summary>
        private Type ConvertPropertyTypeToDelegateType(Type propType, bool get)
        {
            if (propType == typeof(bool))
            {
                return (get ? typeof(GetDelegateBool) : typeof(SetDelegateBool));
            }
            else if (propType == typeof(sbyte))
            {
                return (get ? typeof(GetDelegateInt8) : typeof(SetDelegateInt8));
            }
            else if (propType == typeof(short))
            {
                return (get ? typeof(GetDelegateInt16) : typeof(SetDelegateInt16));
            }
            else if (propType == typeof(int))
            {
                return (get ? typeof(GetDelegateInt32) : typeof(SetDelegateInt32));
            }
            else if (propType == typeof(long))
            {
                return (get ? typeof(GetDelegateInt64) : typeof(SetDelegateInt64));
            }
            else if (propType == typeof(byte))
            {
                return (get ? typeof(GetDelegateUInt8) : typeof(SetDelegateUInt8));
            }
            else if (propType == typeof(ushort))
            {
                return (get ? typeof(GetDelegateUInt16) : typeof(SetDelegateUInt16));
            }
            else if (propType == typeof(uint))
            {
                return (get ? typeof(GetDelegateUInt32) : typeof(SetDelegateUInt32));
            }
            else if (propType == typeof(ulong))
            {
                return (get ? typeof(GetDelegateUInt64) : typeof(SetDelegateUInt64));
            }
            else if (propType == typeof(float))
            {
                return (get ? typeof(GetDelegateFloat) : typeof(SetDelegateFloat));
            }
            else if (propType == typeof(Rect))
            {
                return (get ? typeof(GetDelegateRect) : typeof(SetDelegateRect));
            }
            else if (propType == typeof(Vector2))
            {
                return (get ? typeof(GetDelegateVector2) : typeof(SetDelegateVector2));
            }
            else if (propType == typeof(string))
            {
                return (get ? typeof(GetDelegateString) : typeof(SetDelegateString));
            }
            else if (propType == typeof(UIImage))
            {
                return (get ? typeof(GetDelegateUIImage) : typeof(SetDelegateUIImage));
            }
            else if (propType == typeof(Color))
            {
                return (get ? typeof(GetDelegateColor) : typeof(SetDelegateColor));
            }
            else
            {
                // A null here makes GetDelegatesFromMethodInfos return two null delegates for the
                // property.
                return null;
            }
        }

        /// <summary>
        /// One getter and setter delegate pair per supported property type. Delegate.CreateDelegate
        /// needs the accessor's return and parameter types to match these signatures exactly.
        /// </summary>
        private delegate bool GetDelegateBool();
        private delegate void SetDelegateBool(bool value);

        private delegate sbyte GetDelegateInt8();
        private delegate void SetDelegateInt8(sbyte value);

        private delegate short GetDelegateInt16();
        private delegate void SetDelegateInt16(short value);

        private delegate int GetDelegateInt32();
        private delegate void SetDelegateInt32(int value);

        private delegate long GetDelegateInt64();
        private delegate void SetDelegateInt64(long value);

        private delegate byte GetDelegateUInt8();
        private delegate void SetDelegateUInt8(byte value);

        private delegate ushort GetDelegateUInt16();
        private delegate void SetDelegateUInt16(ushort value);

        private delegate uint GetDelegateUInt32();
        private delegate void SetDelegateUInt32(uint value);

        private delegate ulong GetDelegateUInt64();
        private delegate void SetDelegateUInt64(ulong value);

        private delegate float GetDelegateFloat();
        private delegate void SetDelegateFloat(float value);

        private delegate Rect GetDelegateRect();
        private delegate void SetDelegateRect(Rect value);

        private delegate Vector2 GetDelegateVector2();
        private delegate void SetDelegateVector2(Vector2 value);

        private delegate string GetDelegateString();
        private delegate void SetDelegateString(string value);

        private delegate UIImage GetDelegateUIImage();
        private delegate void SetDelegateUIImage(UIImage value);

        private delegate Color GetDelegateColor();
        private delegate void SetDelegateColor(Color value);




        /// <summary>
        /// Untyped storage for an accessor pair. Subclasses cast the delegates back to their
        /// concrete types and expose a uint view of the value.
        /// </summary>
        private class DelegateWrapperBase
        {
            protected Delegate mGetDelegate = null;
            protected Delegate mSetDelegate = null;
            public DelegateWrapperBase(Delegate getDelegate, Delegate setDelegate)
            {
                mGetDelegate = getDelegate;
                mSetDelegate = setDelegate;
            }
        }

        /// <summary>
        /// Presents a UIImage property as a uint image handle, with 0 standing for a null image in
        /// both directions.
        /// </summary>
        private class DelegateWrapperUIImage : DelegateWrapperBase
        {
            public DelegateWrapperUIImage(GetDelegateUIImage getDelegate, SetDelegateUIImage setDelegate)
                : base(getDelegate, setDelegate)
            {
            }

            // handle mapping to types UI code expects
            public uint TranslatedProperty
            {
                get
                {
                    // If the stored delegate is not a GetDelegateUIImage, the cast gives null and
                    // the property reads as 0.
                    GetDelegateUIImage getDelegate = mGetDelegate as GetDelegateUIImage;
                    if (getDelegate != null)
                    {
                        UIImage udataImage = getDelegate();
                        // A null image maps to handle 0; otherwise the image's UIImageHandle is
                        // returned.
                        return ((udataImage != null) ? udataImage.UIImageHandle : 0);
                    }
                    return 0;
                }
                set
                {
                    SetDelegateUIImage setDelegate = mSetDelegate as SetDelegateUIImage;
                    if (setDelegate != null)
                    {
                        // Each nonzero write makes a new UIImage around the handle, and 0 passes
                        // null to the real setter, so a read after writing 0 gives 0 again.
                        UIImage udata = ((value != 0) ? new UIImage(value) : null);
                        setDelegate(udata);
                    }
                }
            }
        }



        /// <summary>
        /// Presents a Color property as its packed uint ARGB value.
        /// </summary>
        private class DelegateWrapperColor : DelegateWrapperBase
        {
            public DelegateWrapperColor(GetDelegateColor getDelegate, SetDelegateColor setDelegate)
                : base(getDelegate, setDelegate)
            {
            }

            // handle mapping to types UI code expects
            public uint TranslatedProperty
            {
                get
                {
                    GetDelegateColor getDelegate = mGetDelegate as GetDelegateColor;
                    if (getDelegate != null)
                    {
                        Color translatedValue = getDelegate();
                        // Returns the Color's ARGB value. If no getter delegate is present, 0 is
                        // returned instead.
                        return translatedValue.ARGB;
                    }
                    return 0;
                }
                set
                {
                    SetDelegateColor setDelegate = mSetDelegate as SetDelegateColor;
                    if (setDelegate != null)
                    {
                        // Rebuilds a Color from the uint with the Color(uint) constructor before
                        // calling the real setter.
                        Color translatedValue = new Color(value);
                        setDelegate(translatedValue);
                    }
                }
            }
        }




        /// <summary>
        /// Chooses the serialization type ID sent with a custom property. Color maps to
        /// kSerTypeUint32, matching the uint that DelegateWrapperColor exposes. UIImage maps to
        /// kSerTypeObject even though its wrapper also exposes a uint. Any type not listed gives
        /// kSerTypeNone, which makes RegisterCustomDelegates skip the property.
        /// </summary>
        private CustomControlPropertyType ConvertPropertyTypeToEnum(Type propType)
        {
            if (propType == typeof(bool))
            {
                return CustomControlPropertyType.kSerTypeBool;
            }
            else if (propType == typeof(sbyte))
            {
                return CustomControlPropertyType.kSerTypeInt8;
            }
            else if (propType == typeof(short))
            {
                return CustomControlPropertyType.kSerTypeInt16;
            }
            else if (propType == typeof(int))
            {
                return CustomControlPropertyType.kSerTypeInt32;
            }
            else if (propType == typeof(long))
            {
                return CustomControlPropertyType.kSerTypeInt64;
            }
            else if (propType == typeof(byte))
            {
                return CustomControlPropertyType.kSerTypeUint8;
            }
            else if (propType == typeof(ushort))
            {
                return CustomControlPropertyType.kSerTypeUint16;
            }
            else if (propType == typeof(uint))
            {
                return CustomControlPropertyType.kSerTypeUint32;
            }
            else if (propType == typeof(ulong))
            {
                return CustomControlPropertyType.kSerTypeUint64;
            }
            else if (propType == typeof(float))
            {
                return CustomControlPropertyType.kSerTypeFloat;
            }
            else if (propType == typeof(Rect))
            {
                return CustomControlPropertyType.kSerTypeRectFloat;
            }
            else if (propType == typeof(Vector2))
            {
                return CustomControlPropertyType.kSerTypePointFloat;
            }
            else if (propType == typeof(string))
            {
                return CustomControlPropertyType.kSerTypeString16;
            }
            else if (propType == typeof(UIImage))
            {
                return CustomControlPropertyType.kSerTypeObject;
            }
            else if (propType == typeof(Color))
            {
                return CustomControlPropertyType.kSerTypeUint32;
            }
            else
            {
                return CustomControlPropertyType.kSerTypeNone;
            }
        }

        /// <summary>
        /// For each property of the runtime type carrying DesignerEditable, builds delegates bound
        /// to this instance, swaps in uint wrappers for UIImage and Color, and registers the pair
        /// under the attribute's PropertyID. Type.GetProperties() with no flags lists only public
        /// properties, but the accessors are fetched with nonPublic true, so a public property with
        /// a private setter still yields both methods. A supported-type property lacking either
        /// accessor is still registered, with both delegates null.
        /// </summary>
        internal void RegisterCustomDelegates()
        {
            PropertyInfo[] props = this.GetType().GetProperties();
            foreach (PropertyInfo propInfo in props)
            {
                // Inherited attributes are included because the second argument is true.
                DesignerEditable[] attrs = (propInfo.GetCustomAttributes(typeof(DesignerEditable), true) as DesignerEditable[]);
                if (attrs.Length > 0)
                {
                    // Only the first DesignerEditable's PropertyID is used when several are
                    // present.
                    uint id = attrs[0].PropertyID;
                    MethodInfo getMethod = propInfo.GetGetMethod(true);
                    MethodInfo setMethod = propInfo.GetSetMethod(true);

                    Delegate getDelegate, setDelegate;
                    GetDelegatesFromMethodInfos(this, propInfo.PropertyType,
                        getMethod, setMethod, out getDelegate, out setDelegate);
                    WrapDelegatesIfNecessary(propInfo.PropertyType,
                        ref getDelegate, ref setDelegate);

                    // Because Color and UIImage were wrapped above, the delegates passed on are
                    // uint-typed, while the typeID still comes from the declared property type.
                    CustomControlPropertyType typeID = ConvertPropertyTypeToEnum(propInfo.PropertyType);
                    if (typeID != CustomControlPropertyType.kSerTypeNone)
                    {
                        RegisterCustomProperty(id, typeID, getDelegate, setDelegate);
                    }
                }
            }
        }

        /// <summary>
        /// Creates delegates closed over delegateOwner: this window for ordinary properties, or a
        /// wrapper object when called from WrapDelegatesIfNecessary. If either accessor or either
        /// delegate type is missing, both outputs are null, so a half-formed pair is never
        /// produced. Delegate.CreateDelegate throws when the method's signature does not fit the
        /// delegate type.
        /// </summary>
        private void GetDelegatesFromMethodInfos(object delegateOwner, Type propertyType, MethodInfo getMethod, MethodInfo setMethod, out Delegate getDelegate, out Delegate setDelegate)
        {
            Type getType = ConvertPropertyTypeToDelegateType(propertyType, true);
            Type setType = ConvertPropertyTypeToDelegateType(propertyType, false);

            if ((getMethod == null) || (setMethod == null) || (getType == null) || (setType == null))
            {
                getDelegate = null;
                setDelegate = null;
                return;
            }

            getDelegate = Delegate.CreateDelegate(getType, delegateOwner, getMethod);
            setDelegate = Delegate.CreateDelegate(setType, delegateOwner, setMethod);
        }

        /// <summary>
        /// Replaces UIImage and Color delegates with delegates bound to a wrapper's
        /// TranslatedProperty, so the registered accessors read and write uint. For a Color
        /// property, TranslatedProperty's type is uint, so the new pair is GetDelegateUInt32 and
        /// SetDelegateUInt32 with the DelegateWrapperColor as target. The wrapper is then reachable
        /// only through those delegates. Null or mistyped inputs skip wrapping and leave the
        /// delegates unchanged.
        /// </summary>
        private void WrapDelegatesIfNecessary(Type propertyType, ref Delegate getDelegate, ref Delegate setDelegate)
        {
            PropertyInfo transPropInfo = null;
            DelegateWrapperBase wrapper = null;

            if (propertyType == typeof(UIImage))
            {
                GetDelegateUIImage getDel = getDelegate as GetDelegateUIImage;
                SetDelegateUIImage setDel = setDelegate as SetDelegateUIImage;
                if ((getDel != null) && (setDel != null))
                {
                    // the property editor needs to operate on uints - not on a wrapped object
                    wrapper = new DelegateWrapperUIImage(getDel, setDel);
                    // The accessor is found by the literal name "TranslatedProperty". If the
                    // wrapper's property were renamed, transPropInfo would be null and the
                    // unwrapped delegates would be passed on.
                    transPropInfo = wrapper.GetType().GetProperty("TranslatedProperty");
                }
            }
            else if (propertyType == typeof(Color))
            {
                GetDelegateColor getDel = getDelegate as GetDelegateColor;
                SetDelegateColor setDel = setDelegate as SetDelegateColor;
                if ((getDel != null) && (setDel != null))
                {
                    wrapper = new DelegateWrapperColor(getDel, setDel);
                    transPropInfo = wrapper.GetType().GetProperty("TranslatedProperty");
                }
            }
            else
            {
                // Types other than UIImage and Color keep the delegates built directly from the
                // property.
                return; // no need
            }

            if ((transPropInfo != null) && (wrapper != null))
            {
                // re-derive delegates that get passed to C++ now that we've substituted wrappers
                MethodInfo getDelMethodInfo = transPropInfo.GetGetMethod(true);
                MethodInfo setDelMethodInfo = transPropInfo.GetSetMethod(true);
                // The out parameters overwrite the caller's ref delegates, so
                // RegisterCustomDelegates goes on to register the wrapper-bound pair.
                GetDelegatesFromMethodInfos(wrapper, transPropInfo.PropertyType, getDelMethodInfo, setDelMethodInfo, out getDelegate, out setDelegate);
            }
        }

        /// <summary>
        /// Appends both delegates to the list before handing them to UIManager, with the enum
        /// narrowed to ushort. Registering the same propID twice appends another pair rather than
        /// replacing the first.
        /// </summary>
        private void RegisterCustomProperty(uint propID, CustomControlPropertyType typeID, Delegate getDelegate, Delegate setDelegate)
        {
            mCustomControlPropertyDelegates.Add(getDelegate);
            mCustomControlPropertyDelegates.Add(setDelegate);

            UIManager.RegisterCustomControlDelegates(this, propID, (ushort)typeID, getDelegate, setDelegate);
        }

        #endregion

        /// <summary>
        /// Empty virtual hook for subclasses to override.
        /// </summary>
        public virtual void PreInit()
        {
        }

        /// <summary>
        /// Raised by the InitCalled setter. Dispose sets it to null, dropping all subscribers.
        /// </summary>
        public event InitCompleteCallback InitComplete;

        public bool InitCalled
        {
            get { return this.mInitCalled; }
            // Every assignment of true raises InitComplete again, including a repeated true.
            // Assigning false only stores the flag. Handlers run synchronously inside the setter.
            internal set
            {
                this.mInitCalled = value;
                if (this.mInitCalled)
                {
                    if (InitComplete != null)
                    {
                        InitComplete();
                    }
                }
            }
        }
        protected bool mInitCalled = false;

        /// <summary>
        /// Empty virtual hook for subclasses to override.
        /// </summary>
        public virtual void Init()
        {
        }

        #region Events

        public delegate void InitCompleteCallback();

        /// <summary>
        /// Like every event below, handlers are not stored in this object. Add and remove forward
        /// to UIManager with this window and an event code, so unsubscribing must go through the
        /// same accessor.
        /// </summary>
        internal event UIEventHandler<UIEventArgs> InternalWindowShutdown
        {
            add { UIManager.RegisterEvent<UIEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseWinProcRemoval, value); }
            remove { UIManager.DeRegisterEvent<UIEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseWinProcRemoval, value); }
        }

        /// <summary>
        /// Numeric event codes passed to UIManager.RegisterEvent, DeRegisterEvent and ProcessEvent.
        /// They are not contiguous. The drag codes OR a small index into 0x05108300; for example,
        /// DragOver is 0x05108300 | 0x02 = 0x05108302.
        /// </summary>
        public enum WindowBaseEvents : uint
        {
            kEventWindowBaseMouseDown = 0x0006,
            kEventWindowBaseMouseUp = 0x0007,
            kEventWindowBaseMouseMove = 0x0008,
            kEventWindowBaseMouseWheel = 0x0009,
            kEventWindowBaseCaptureChange = 0x000B,
            kEventWindowBaseTick = 0x000C,
            kEventWindowBaseAreaChange = 0x000F,
            kEventWindowBaseAttach = 0x0010,
            kEventWindowBaseDetach = 0x0011,
            kEventWindowBaseHitTest = 0x0013,
            kEventWindowBaseTriggerDown = 0x0018,
            kEventWindowBaseTriggerUp = 0x0019,
            kEventWindowBaseFocusAcquired = 0x001A,
            kEventWindowBaseFocusLost = 0x001B,
            kEventWindowBaseVisibilityChange = 0x0021,

            // polite hacks
            kEventWindowBaseWinProcRemoval = 0x00001001,
            kEventWindowBaseFadeTransitionFinished = 0x00010002,
            kEventWindowBaseEffectFinished = 0x00010003,

            kEventWindowBaseDragEnter = 0x05108300 | 0x00,
            kEventWindowBaseDragLeave = 0x05108300 | 0x01,
            kEventWindowBaseDragOver = 0x05108300 | 0x02,
            kEventWindowBaseDragDrop = 0x05108300 | 0x03,
            kEventWindowBaseDragEnd = 0x05108300 | 0x04,
            kEventWindowBaseDragQueryContinue = 0x05108300 | 0x05,
        }

        /// <summary>
        /// Subscribes through UIManager under kEventWindowBaseTick (0x000C), with plain
        /// UIEventArgs. The mouse, focus, capture, area, hit-test, trigger and visibility events
        /// below follow the same pattern, each with its own args type.
        /// </summary>
        public event UIEventHandler<UIEventArgs> Tick
        {
            add { UIManager.RegisterEvent<UIEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseTick, value); }
            remove { UIManager.DeRegisterEvent<UIEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseTick, value); }
        }

        public event UIEventHandler<UIMouseEventArgs> MouseDown
        {
            add { UIManager.RegisterEvent<UIMouseEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseMouseDown, value); }
            remove { UIManager.DeRegisterEvent<UIMouseEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseMouseDown, value); }
        }

        public event UIEventHandler<UIMouseEventArgs> MouseUp
        {
            add { UIManager.RegisterEvent<UIMouseEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseMouseUp, value); }
            remove { UIManager.DeRegisterEvent<UIMouseEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseMouseUp, value); }
        }

        public event UIEventHandler<UIMouseEventArgs> MouseMove
        {
            add { UIManager.RegisterEvent<UIMouseEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseMouseMove, value); }
            remove { UIManager.DeRegisterEvent<UIMouseEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseMouseMove, value); }
        }

        public event UIEventHandler<UIMouseEventArgs> MouseWheel
        {
            add { UIManager.RegisterEvent<UIMouseEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseMouseWheel, value); }
            remove { UIManager.DeRegisterEvent<UIMouseEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseMouseWheel, value); }
        }

        public event UIEventHandler<UIFocusChangeEventArgs> FocusAcquired
        {
            add { UIManager.RegisterEvent<UIFocusChangeEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseFocusAcquired, value); }
            remove { UIManager.DeRegisterEvent<UIFocusChangeEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseFocusAcquired, value); }
        }

        public event UIEventHandler<UIFocusChangeEventArgs> FocusLost
        {
            add { UIManager.RegisterEvent<UIFocusChangeEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseFocusLost, value); }
            remove { UIManager.DeRegisterEvent<UIFocusChangeEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseFocusLost, value); }
        }

        public event UIEventHandler<UICaptureChangeEventArgs> CaptureChange
        {
            add { UIManager.RegisterEvent<UICaptureChangeEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseCaptureChange, value); }
            remove { UIManager.DeRegisterEvent<UICaptureChangeEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseCaptureChange, value); }
        }

        public event UIEventHandler<UIAreaChangeEventArgs> AreaChange
        {
            add { UIManager.RegisterEvent<UIAreaChangeEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseAreaChange, value); }
            remove { UIManager.DeRegisterEvent<UIAreaChangeEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseAreaChange, value); }
        }

        public event UIEventHandler<UIEventArgs> Attach
        {
            add { UIManager.RegisterEvent<UIEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseAttach, value); }
            remove { UIManager.DeRegisterEvent<UIEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseAttach, value); }
        }

        public event UIEventHandler<UIEventArgs> Detach
        {
            add { UIManager.RegisterEvent<UIEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDetach, value); }
            remove { UIManager.DeRegisterEvent<UIEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDetach, value); }
        }

        /// <summary>
        /// Uses UIHitTestEventArgs under code 0x0013.
        /// </summary>
        public event UIEventHandler<UIHitTestEventArgs> HitTest
        {
            add { UIManager.RegisterEvent<UIHitTestEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseHitTest, value); }
            remove { UIManager.DeRegisterEvent<UIHitTestEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseHitTest, value); }
        }

        public event UIEventHandler<UITriggerEventArgs> TriggerDown
        {
            add { UIManager.RegisterEvent<UITriggerEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseTriggerDown, value); }
            remove { UIManager.DeRegisterEvent<UITriggerEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseTriggerDown, value); }
        }

        public event UIEventHandler<UITriggerEventArgs> TriggerUp
        {
            add { UIManager.RegisterEvent<UITriggerEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseTriggerUp, value); }
            remove { UIManager.DeRegisterEvent<UITriggerEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseTriggerUp, value); }
        }

        public event UIEventHandler<UIVisibilityChangeEventArgs> VisibilityChange
        {
            add { UIManager.RegisterEvent<UIVisibilityChangeEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseVisibilityChange, value); }
            remove { UIManager.DeRegisterEvent<UIVisibilityChangeEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseVisibilityChange, value); }
        }

        /// <summary>
        /// Operation selectors for the single UIManager.EffectListGeneric entry point that
        /// EffectsList multiplexes all of its list operations through.
        /// </summary>
        internal enum EffectListGenericID
        {
            kEffectListAdd = 0,
            kEffectListRemove = 1,
            kEffectListRemoveAll = 2,
            kEffectListGetValue = 3,
            kEffectListHasValue = 4,
            kEffectListCount = 5
        }

        /// <summary>
        /// Both completion events use UIHandledEventArgs, under the high-range codes 0x00010002 and
        /// 0x00010003.
        /// </summary>
        public event UIEventHandler<UIHandledEventArgs> FadeTransitionFinished
        {
            add { UIManager.RegisterEvent<UIHandledEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseFadeTransitionFinished, value); }
            remove { UIManager.DeRegisterEvent<UIHandledEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseFadeTransitionFinished, value); }
        }
        public event UIEventHandler<UIHandledEventArgs> EffectFinished
        {
            add { UIManager.RegisterEvent<UIHandledEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseEffectFinished, value); }
            remove { UIManager.DeRegisterEvent<UIHandledEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseEffectFinished, value); }
        }

        #endregion

        #region Window Properties

        /// <summary>
        /// Keys for the UIManager property getters and setters. kPropWindowFlags is one bitfield
        /// shared by Visible, Enabled, ClickToFront, Topmost, IgnoreMouse, ComplexHitTesting and
        /// Clip, each of which reads or writes a single bit of it.
        /// </summary>
        protected enum PropertyID : uint
        {
            kPropWindowFlags          = 0xEEC1B000,
            kPropWindowID             = 0xEEC1B001,
            kPropWindowCommandID      = 0xEEC1B002,
            kPropWindowDrawState      = 0xEEC1B003,
            kPropWindowShadeColor     = 0xEEC1B004,
            kPropWindowArea           = 0xEEC1B005,
            kPropWindowFillColor      = 0xEEC1B006,
            kPropWindowFillDrawable   = 0xEEC1B007,
            kPropWindowCursor         = 0xEEC1B009,
            kPropWindowCaption        = 0xEEC1B00A,
            kPropWindowTextStyle      = 0xEEC1B00E,
            kPropWindowTooltipText    = 0xEEC1B00F,
            kPropWindowSoundGroup     = 0xEEC1B010,
            kPropCustomControlID      = 0x03AA2000,
            kPropCustomControlFlags   = 0x03AA2001,
        }

        /// <summary>
        /// Bit masks within the kPropWindowFlags value, used with GetFlagProperty and
        /// SetFlagProperty so that only one bit changes per write.
        /// </summary>
        protected enum WindowFlags : uint
        {
            kMaskWindowFlagsVisible     = 0x0001, // window/subtree is visible
            kMaskWindowFlagsEnabled     = 0x0002, // window/subtree accepts input
            kMaskWindowFlagsSortable    = 0x0004, // children sorted in zorder
            kMaskWindowFlagsIgnoreMouse = 0x0010, // children may not receive MouseOver and MouseDown
            kMaskWindowFlagsHitTest     = 0x0020, // defer to window test before children
            kMaskWindowFlagsTopmost     = 0x0040, // window or children may not receive MouseOver and MouseDown when a higher window has mouse capture
            kMaskWindowFlagsClip        = 0x0400  // clip drawing to bounds
        }

        /// <summary>
        /// The low three bits (mask 0x07) hold one of the state values 0 to 3. kDrawStateChecked
        /// (0x08) lies outside the mask.
        /// </summary>
        public enum DrawStateFlags : uint
        {
            kDrawStateNormal = 0x00,
            kDrawStateDisabled = 0x01,
            kDrawStateHighlighted = 0x02,
            kDrawStateActive = 0x03,
            kDrawStateMask = 0x07,
            kDrawStateChecked = 0x08
        }

        // -- Flags

        public uint DrawState
        {
            // Both directions are masked with 0x07. A native value of 0x0A reads as 0x02, and
            // writing 0x0B sends 0x03, so the Checked bit cannot be set through this property.
            get { return (UIManager.GetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowDrawState) & (uint)DrawStateFlags.kDrawStateMask); }
            set { UIManager.SetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowDrawState, (value & (uint)DrawStateFlags.kDrawStateMask)); }
        }

        public bool Visible
        {
            get { return UIManager.GetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsVisible); }
            set { UIManager.SetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsVisible, value); }
        }

        public virtual bool Enabled
        {
            get { return UIManager.GetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsEnabled); }
            set { UIManager.SetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsEnabled, value); }
        }

        /// <summary>
        /// Reads and writes the kMaskWindowFlagsSortable bit (0x0004).
        /// </summary>
        public bool ClickToFront
        {
            get { return UIManager.GetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsSortable); }
            set { UIManager.SetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsSortable, value); }
        }

        public bool Topmost
        {
            get { return UIManager.GetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsTopmost); }
            set { UIManager.SetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsTopmost, value); }
        }

        public bool IgnoreMouse
        {
            get { return UIManager.GetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsIgnoreMouse); }
            set { UIManager.SetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsIgnoreMouse, value); }
        }

        /// <summary>
        /// Reads and writes the kMaskWindowFlagsHitTest bit (0x0020).
        /// </summary>
        public bool ComplexHitTesting
        {
            get { return UIManager.GetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsHitTest); }
            set { UIManager.SetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsHitTest, value); }
        }

        // -- Identification

        public uint InstanceID
        {
            // Comes from UIManager.GetInstanceID on the object, not from a window property.
            // ShouldShowTooltip returns this value.
            get { return UIManager.GetInstanceID(this); }
        }

        public uint ID
        {
            get { return UIManager.GetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowID); }
            set { UIManager.SetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowID, value); }
        }

        public uint CommandID
        {
            get { return UIManager.GetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowCommandID); }
            set { UIManager.SetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowCommandID, value); }
        }

        /// <summary>
        /// Read-only here; no setter writes kPropCustomControlID.
        /// </summary>
        public uint CustomControlID
        {
            get { return UIManager.GetUInt32Property(this.WinHandle, (uint)PropertyID.kPropCustomControlID); }
        }

        protected enum CustomControlFlags : uint
        {
            kMaskCustomControlFlagsDisposeOnDetach = 1 << 0
        }

        /// <summary>
        /// Windows that UIManager.IsCustomControl does not report as custom controls always read
        /// false and ignore writes. Custom controls read and write bit 0 of
        /// kPropCustomControlFlags.
        /// </summary>
        public bool DisposeOnDetach
        {
            get
            {
                if (!UIManager.IsCustomControl(this))
                    return (false);
                else
                    return UIManager.GetFlagProperty(this.WinHandle, (uint)PropertyID.kPropCustomControlFlags, (uint)CustomControlFlags.kMaskCustomControlFlagsDisposeOnDetach);
            }
            set
            {
                if (UIManager.IsCustomControl(this))
                    UIManager.SetFlagProperty(this.WinHandle, (uint)PropertyID.kPropCustomControlFlags, (uint)CustomControlFlags.kMaskCustomControlFlagsDisposeOnDetach, value);
            }
        }

        // -- Rendering

        public Rect Area
        {
            get { return UIManager.GetRectProperty(this.WinHandle, (uint)PropertyID.kPropWindowArea); }
            set
            {
                // Reads the current area first and writes only when it differs, so each assignment
                // costs at least one native read.
                if (this.Area != value)
                {
                    UIManager.SetRectProperty(this.WinHandle, (uint)PropertyID.kPropWindowArea, value);
                }
            }
        }

        public Rect PhysicalArea
        {
            // Computed by UIManager from the window rather than read from a stored property,
            // unlike Area.
            get { return UIManager.GetPhysicalArea(this); }
        }

        /// <summary>
        /// Moves the window without resizing it.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return Area.TopLeft;
            }
            set
            {
                Rect area = Area;
                // Shifts both corners by the same offset. For example, area (10,20)-(110,70) moved
                // to (30,25) gives dist (20,5) and new area (30,25)-(130,75).
                Vector2 dist = value - area.TopLeft;
                area.TopLeft = value;
                area.BottomRight += dist;
                // Skips the write when nothing moved. The Area setter would also compare, so this
                // saves a second native read and write.
                if (area != Area)
                {
                    Area = area;
                }
            }
        }

        public uint CursorID
        {
            get { return UIManager.GetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowCursor); }
            set
            {
                UIManager.SetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowCursor, value);
                // After storing the new cursor ID, asks UIManager to invalidate the cursor for
                // this window.
                UIManager.InvalidateCursor(this);
            }
        }

        public string Caption
        {
            get { return UIManager.GetStringProperty(this.WinHandle, (uint)PropertyID.kPropWindowCaption); }
            set { UIManager.SetStringProperty(this.WinHandle, (uint)PropertyID.kPropWindowCaption, value); }
        }

        public uint TextStyle
        {
            get { return UIManager.GetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowTextStyle); }
            set { UIManager.SetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowTextStyle, value); }
        }

        public string TooltipText
        {
            get { return UIManager.GetStringProperty(this.WinHandle, (uint)PropertyID.kPropWindowTooltipText); }
            set
            {
                // Stores the text on the native window, then updates the tooltip currently
                // registered for this handle if it is a SimpleTextTooltip, so a visible tooltip
                // shows the new text. Other tooltip types are left as they are.
                UIManager.SetStringProperty(this.WinHandle, (uint)PropertyID.kPropWindowTooltipText, value);
                SimpleTextTooltip info = UIManager.GetCurrentWindowBaseTooltip(this.WinHandle) as SimpleTextTooltip;
                if (info != null)
                    info.TooltipText = value;
            }
        }

        public virtual uint SoundGroup
        {
            get { return UIManager.GetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowSoundGroup); }
            set { UIManager.SetUInt32Property(this.WinHandle, (uint)PropertyID.kPropWindowSoundGroup, value); }
        }

        public Color FillColor
        {
            // Uses the Color property calls, unlike the uint-typed properties above.
            get { return UIManager.GetColorProperty(this.WinHandle, (uint)PropertyID.kPropWindowFillColor); }
            set { UIManager.SetColorProperty(this.WinHandle, (uint)PropertyID.kPropWindowFillColor, value); }
        }

        public Color ShadeColor
        {
            get { return UIManager.GetColorProperty(this.WinHandle, (uint)PropertyID.kPropWindowShadeColor); }
            set { UIManager.SetColorProperty(this.WinHandle, (uint)PropertyID.kPropWindowShadeColor, value); }
        }

        public bool Clip
        {
            get { return UIManager.GetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsClip); }
            set { UIManager.SetFlagProperty(this.WinHandle, (uint)PropertyID.kPropWindowFlags, (uint)WindowFlags.kMaskWindowFlagsClip, value); }
        }

        public virtual object Tag
        {
            // The tag is held by UIManager for this window, not in a field of the wrapper.
            get { return UIManager.GetWindowTag(this); }
            set { UIManager.SetWindowTag(this, value); }
        }

        #endregion

        #region Drag & Drop

        public void StartDragDrop(object data)
        {
            // Passes 0 for both cursor IDs.
            StartDragDrop(data, 0, 0);
        }

        public void StartDragDrop(object data, uint validCursorID, uint invalidCursorID)
        {
            UIManager.StartDragDrop(this, data, validCursorID, invalidCursorID);
        }

        public void StartDragDrop(object data, uint validCursorID, uint invalidCursorID, bool dragRelease)
        {
            UIManager.StartDragDrop(this, data, validCursorID, invalidCursorID, dragRelease);
        }

        public void CancelDragDrop()
        {
            UIManager.CancelDragDrop(this);
        }

        /// <summary>
        /// Sends one of the drag event codes through UIManager.ProcessEvent with the mouse
        /// position. The int slot is unused here, while result is passed by ref so handlers can
        /// change it for the caller.
        /// </summary>
        internal void FireDragEvent(uint eventType, Vector2 mousePosition, ref bool result, Modifiers modifiers)
        {
            int ignored = 0;
            UIManager.ProcessEvent(this.WinHandle, eventType, this, null,
                0, ref ignored, (int)modifiers, mousePosition.x, mousePosition.y, 0.0f, 0.0f, ref result, "");
        }

        internal void FireDragQueryContinueEvent(ref DragAction action, WindowBase dragDestinationWindow, MouseKeys mouseKey, Modifiers modifiers, bool mouseDown)
        {
            // DragAction travels as an int by ref and is cast back after the call, so handlers can
            // change the action. mouseDown is a value parameter, so any change ProcessEvent makes
            // to it stays inside this method.
            int actAsInt = (int)action;
            UIManager.ProcessEvent(this.WinHandle, (uint)WindowBaseEvents.kEventWindowBaseDragQueryContinue, this, dragDestinationWindow, 
                (int)mouseKey, ref actAsInt, (int)modifiers, 0.0f, 0.0f, 0.0f, 0.0f, ref mouseDown, "");
            action = (DragAction)actAsInt;
        }

        public event UIEventHandler<UIDragEventArgs> DragEnter
        {
            add { UIManager.RegisterEvent<UIDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragEnter, value); }
            remove { UIManager.DeRegisterEvent<UIDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragEnter, value); }
        }

        public event UIEventHandler<UIDragEventArgs> DragLeave
        {
            add { UIManager.RegisterEvent<UIDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragLeave, value); }
            remove { UIManager.DeRegisterEvent<UIDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragLeave, value); }
        }

        public event UIEventHandler<UIDragEventArgs> DragOver
        {
            add { UIManager.RegisterEvent<UIDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragOver, value); }
            remove { UIManager.DeRegisterEvent<UIDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragOver, value); }
        }

        public event UIEventHandler<UIDragEventArgs> DragDrop
        {
            add { UIManager.RegisterEvent<UIDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragDrop, value); }
            remove { UIManager.DeRegisterEvent<UIDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragDrop, value); }
        }

        public event UIEventHandler<UIDragEventArgs> DragEnd
        {
            add { UIManager.RegisterEvent<UIDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragEnd, value); }
            remove { UIManager.DeRegisterEvent<UIDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragEnd, value); }
        }

        public event UIEventHandler<UIQueryContinueDragEventArgs> DragQueryContinue
        {
            add { UIManager.RegisterEvent<UIQueryContinueDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragQueryContinue, value); }
            remove { UIManager.DeRegisterEvent<UIQueryContinueDragEventArgs>(this, (uint)WindowBaseEvents.kEventWindowBaseDragQueryContinue, value); }
        }

        #endregion

        #region Effects

        /// <summary>
        /// Created in the constructor and Revive, and set to null by Dispose, so EffectList returns
        /// null on a disposed window.
        /// </summary>
        private EffectsList mEffectList;
        public WindowBase.EffectsList EffectList
        {
            get { return this.mEffectList; }
        }

        #endregion

        #region Hierarchy

        public WindowBase Parent
        {
            get
            {
                // The parent is looked up in UIManager each time rather than cached.
                return UIManager.GetParentWindow(this);
            }
        }

        public WindowBase GetChildByID(uint id, bool recurse = true)
        {
            return UIManager.GetChildByID(this, id, recurse);
        }

        public WindowBase GetChildByIndex(uint index)
        {
            return UIManager.GetChildByIndex(this, index);
        }

        public void AddChild(WindowBase childWindow)
        {
            UIManager.AddChild(this, childWindow);
        }

        public void RemoveChild(WindowBase childWindow)
        {
            UIManager.RemoveChild(this, childWindow);
        }

        /// <summary>
        /// Detaches the child before disposing it, so UIManager removes it while its handle is
        /// still nonzero.
        /// </summary>
        public void DestroyChild(WindowBase childWindow)
        {
            UIManager.RemoveChild(this, childWindow);
            childWindow.Dispose();
        }

        public void DestroyAllChildren()
        {
            UIManager.DestroyAllChildren(this);
        }

        public void MoveToFront()
        {
            // The flag selects the direction: true moves the window to the front, MoveToBack
            // passes false.
            UIManager.MoveDrawOrder(this, true);
        }

        public void MoveToBack()
        {
            UIManager.MoveDrawOrder(this, false);
        }

        #endregion

        #region Miscellaneous

        public Vector2 WindowToScreen(Vector2 windowPosition)
        {
            // The third argument picks the direction: true converts window to screen, false
            // converts screen to window.
            return UIManager.WindowScreenTransform(this, windowPosition, true);
        }

        public Vector2 ScreenToWindow(Vector2 screenPosition)
        {
            return UIManager.WindowScreenTransform(this, screenPosition, false);
        }

        /// <summary>
        /// Invalidate the window, causing the window and all its subwindows to redraw.
        /// </summary>
        public void Invalidate()
        {
            UIManager.Invalidate(this);
        }

        public void CenterInParent()
        {
            CenterInParent(true, true);
        }

        /// <summary>
        /// Centers the window using the parent's PhysicalArea size and keeps this window's own
        /// size. An axis that is not centered keeps its current top-left coordinate. Math.Round
        /// rounds halves to even: with parent width 800, a 301-wide window gets left 249.5 → 250,
        /// and a 303-wide one gets 248.5 → 248.
        /// </summary>
        public void CenterInParent(bool horizontal, bool vertical)
        {
            Rect thisArea = Area;
            Rect parentArea = Parent.PhysicalArea;
            float thisWidth = thisArea.Width;
            float thisHeight = thisArea.Height;
            float parentWidth = parentArea.Width;
            float parentHeight = parentArea.Height;
            float left = horizontal ? (float)System.Math.Round((parentWidth - thisWidth) * 0.5f) : thisArea.TopLeft.x;
            float top = vertical ? (float)System.Math.Round((parentHeight - thisHeight) * 0.5f) : thisArea.TopLeft.y;
            thisArea.Set(left, top, left + thisWidth, top + thisHeight);
            Area = thisArea;
        }

        /// <summary>
        /// Convenience wrapper to call <see cref="UIManager.AddTriggerHook"/>.  
        /// <para>
        /// If you want modal trigger hook support, please use the AddModalTriggerHook function below!
        /// As of right now, modal trigger support is somewhat limited.
        /// </para>
        /// </summary>
        public uint AddTriggerHook(string map, TriggerActivationMode mode, int priority)
        {
            // Registers an ordinary, non-modal hook; AddModalTriggerHook passes true instead.
            return UIManager.AddTriggerHook(this, map, mode, priority, false);
        }

        /// <summary>
        /// Adds a trigger hook as a modal hook.  This is not the same as a normal trigger hook.  
        /// Modal hooks have a lot of restrictions on their use.  At minimum you should only use 
        /// modal hooks if you are intending to create a UI window overlay and the window will 
        /// occupy the entire screen.  Modal hooks will be checked before any other hierarchy as 
        /// part of the normal UIManager input.Update() (Which appears to be called from XInput). 
        /// If a modal hook matches the input, it will prevent all other UI elements from processing 
        /// the input.  That said, you should be able to process the events and queue operations 
        /// that get processed outside of input.Update().
        /// </summary>
        /// <param name="map">The trigger map this is being hooked to</param>
        /// <param name="mode">Activation mode for the input data.  (Detail level on button, 
        /// axis, or particular string commands)</param>
        /// <param name="priority">Integer sort priority, higher priority hooks will be 
        /// checked first</param>
        /// <returns>Handle to the added hook instance</returns>
        public uint AddModalTriggerHook(string map, TriggerActivationMode mode, int priority)
        {
            return UIManager.AddTriggerHook(this, map, mode, priority, true);
        }

        /// <summary>
        /// Works on the hook handle alone and does not involve this window.
        /// </summary>
        public bool RemoveTriggerHook(uint triggerHandle)
        {
            return UIManager.RemoveTriggerHook(triggerHandle);
        }

        /// <summary>
        /// Convenience wrapper to call <seealso cref="UIManager.ActivateTriggerHook"/>
        /// </summary>
        /// <param name="triggerHandle">Handle to the hook created with AddTriggerHook</param>
        /// <returns>True if hook was successfully activated, otherwise false</returns>
        public bool ActivateTriggerHook(uint triggerHandle)
        {
            return UIManager.ActivateTriggerHook(triggerHandle);
        }

        /// <summary>
        /// Convenience wrapper to call <seealso cref="UIManager.DeactivateTriggerHook"/>
        /// </summary>
        /// <param name="triggerHandle">Handle to the hook created with AddTriggerHook</param>
        /// <returns>True if hook was successfully deactivated, otherwise false</returns>
        public bool DeactivateTriggerHook(uint triggerHandle)
        {
            return UIManager.DeactivateTriggerHook(triggerHandle);
        }

        /// <summary>
        /// Two wrapper objects are equal when their handles match. Every disposed wrapper has
        /// handle 0, so all disposed wrappers compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return (false);

            WindowBase other = obj as WindowBase;
            if (other == null)
                return (false);

            return this.WinHandle == other.WinHandle;
        }

        public override int GetHashCode()
        {
            // The unchecked uint-to-int cast wraps, so 0x80000000 hashes to int.MinValue. The hash
            // changes to 0 after Dispose, so a window used as a dictionary key should be removed
            // before it is disposed.
            return (int)this.WinHandle;
        }

        public static bool operator ==(WindowBase a, WindowBase b)
        {
            // Reference equality first covers both sides being null (true) and the same instance.
            // Then a single null side gives false, before any handle is read.
            if (Object.ReferenceEquals(a, b))
                return (true);

            if (Object.ReferenceEquals(a, null))
                return (false);
            else if (Object.ReferenceEquals(b, null))
                return (false);

            return (a.WinHandle == b.WinHandle);
        }

        public static bool operator !=(WindowBase a, WindowBase b)
        {
            return !(a == b);
        }

        public bool Disposed
        {
            get { return (this.mWinHandle == 0); }
        }

        /// <summary>
        /// Acts only while the handle is nonzero, so repeated calls do nothing. The native window
        /// is destroyed before the handle is cleared, so UIManager still sees the live handle.
        /// Finalization then follows the pool result. Pooled during finalization: re-register, so
        /// the finalizer can run again later. Not pooled on an explicit call: suppress
        /// finalization. Pooled on an explicit call: the finalizer stays registered. Not pooled
        /// during finalization: no change.
        /// </summary>
        private void Dispose(bool fromDtor)
        {
            if (this.mWinHandle != 0)
            {
                UIManager.DestroyWindow(this);

                this.mWinHandle = 0;
                this.mCustomControlPropertyDelegates = null;
                this.mEffectList = null;
                this.mInitCalled = false;
                this.InitComplete = null;

                // now that this has been disposed ... re-register it with the GC
                // (not that it helps any because we will never find where this
                // dead reference is getting stored - even GC.ReRegisterForFinalize
                // just fixes the symptoms of the problem and not the cause).
                bool returnedToPool = UIManager.ReturnToPool(this);
                if ((returnedToPool) && (fromDtor))
                    GC.ReRegisterForFinalize(this);
                else if ((!returnedToPool) && (!fromDtor))
                    GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destroy the Win UI instance and remove all associated data.
        /// </summary>
        /// <remarks>
        /// Though the delegates will be removed from memory when the Win UI instance is destroyed,
        /// all C# references to delegate objects must be explicitly removed if the delegates are to
        /// be reclaimed by garbage collection.
        /// 
        /// In general this means calling all necessary RemoveX() methods, setting all references
        /// (except the one to the object being disposed, which can be null when Dispose is called)
        /// to null, and removing all references to the event handlers which usually look something
        /// like new ...(OnSomething).
        /// </remarks>
        public virtual void Dispose()
        {
            // Explicit disposal. Passing false lets Dispose(bool) suppress finalization when the
            // object is not pooled.
            Dispose(false);
        }

        #endregion ---

        #region Tooltips

        /// <summary>
        /// Determines whether this class and all children will use 
        /// global default timing values or this class' specific 
        /// values.
        /// </summary>
        public bool ToolTipUseDefault
        {
            // Reads true when TooltipManager holds no custom timing entry for this handle.
            // Assigning true clears the entry and false creates one.
            private get
            {
                return (!TooltipManager.HasWindowCustomTimingValue(this.mWinHandle));
            }
            set
            {
                if (value)
                    TooltipManager.ClearWindowCustomTimingValue(this.mWinHandle);
                else
                    TooltipManager.CreateWindowCustomTimingValue(this.mWinHandle);
            }
        }

        /// <summary>
        /// If not using default timing, the amount of time this 
        /// class needs to be moused over before the tooltip becomes 
        /// visible.
        /// </summary>
        public float ToolTipStartTime
        {
            private get
            {
                // Timing slot 0 holds the start time. The timeout and transition properties use
                // slots 1 and 2 of the same per-handle entry.
                return (TooltipManager.GetWindowCustomTimingValue(this.mWinHandle, 0));
            }
            set
            {
                TooltipManager.SetWindowCustomTimingValue(this.mWinHandle, 0, value);
            }
        }

        /// <summary>
        /// If not using default timing, the amount of time after 
        /// which the tooltip becomes visible that it disappears, 
        /// even if the mouse remains over this class.
        /// </summary>
        public float ToolTipTimeoutTime
        {
            private get
            {
                return (TooltipManager.GetWindowCustomTimingValue(this.mWinHandle, 1));
            }
            set
            {
                TooltipManager.SetWindowCustomTimingValue(this.mWinHandle, 1, value);
            }
        }

        /// <summary>
        /// If not using default timing, the amount of time over 
        /// which the tooltip will fade out once timed out.
        /// </summary>
        public float ToolTipTransitionTime
        {
            private get
            {
                return (TooltipManager.GetWindowCustomTimingValue(this.mWinHandle, 2));
            }
            set
            {
                TooltipManager.SetWindowCustomTimingValue(this.mWinHandle, 2, value);
            }
        }

        /// <summary>
        /// Callback to call to create a tooltip.  You can supply a different callback 
        /// here on a per-window basis to override the default tooltip for a single window.
        /// </summary>
        public CreateTooltipCallback CreateTooltipCallbackFunction
        {
            private get
            {
                // The callback is stored by UIManager for this window, not in a field here.
                return UIManager.GetCreateTooltipCallback(this);
            }
            set
            {
                UIManager.SetCreateTooltipCallback(this, value);
            }
        }

        /// <summary>
        /// Overridable callback to determine whether the tooltip needs to be created in the first place.
        /// This implementation returns a non-0ul value if <see cref="CreateTooltipCallbackFunction"/> is non-null
        /// or the <see cref="TooltipText"/> string is non-null and non-empty.
        /// </summary>
        /// <param name="mousePosition">Mouse Position</param>
        /// <param name="mousedOverWindow">Window being moused over</param>
        /// <returns>Should return 0ul if a tooltip for this window is <u>not</u> to be displayed.  
        /// Should return non-0ul if a tooltip for this window is to be displayed.  This return 
        /// value will eventually get passed to tooltip providers.</returns>
        public virtual ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            // The nonzero token returned is InstanceID widened to ulong, so a window whose
            // InstanceID is 0 reads as having no tooltip even when it has text or a callback.
            if ((this.CreateTooltipCallbackFunction != null) || (!String.IsNullOrEmpty(this.TooltipText)))
                return (this.InstanceID);
            else
                return 0ul;
        }

        /// <summary>
        /// Create the tooltip for a given WindowBase.  You can supply your 
        /// own delegate to fill this in on a per-window basis.
        /// </summary>
        public virtual Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            // A per-window callback takes precedence and receives this window, not
            // mousedOverWindow, as its parent argument.
            CreateTooltipCallback createCallback = this.CreateTooltipCallbackFunction;
            if (createCallback != null)
                return (createCallback(mousePosition, this, ref tooltipPosition));

            SimpleTextTooltip tooltip = new SimpleTextTooltip(this.TooltipText);
            // Registers the default tooltip as the current one for this handle, which is what lets
            // the TooltipText setter update it while it is shown.
            UIManager.SetCurrentWindowBaseTooltip(tooltip, this.WinHandle);
            return (tooltip);
        }

        /// <summary>
        /// Tooltip system has hidden us, we need to reset our
        /// state (timer) so it's ready to display normally the 
        /// next time we get a tooltip (WindowBase was moused over 
        /// right after the tooltip got hidden).
        /// </summary>
        public virtual void NotifyTooltipHidden()
        {
            // Clears the current tooltip by passing null with UInt32.MaxValue rather than this
            // window's handle.
            UIManager.SetCurrentWindowBaseTooltip(null, UInt32.MaxValue);
        }

        /// <summary>
        /// Timing control for tooltips.  This is accessed both from the native UI system and 
        /// from the tooltip manager to determine how long a particular <see cref="WindowBase"/> 
        /// will take before showing the tooltip.  There are 3 overridable timings, startTime, 
        /// timeoutTime, and transitionTime that control how long it'll take to start showing 
        /// the tooltip, how long the tooltip should stay before timing out, and how quickly 
        /// the tooltip transition should fade.
        /// </summary>
        /// <param name="startTime">Quantity of time for tooltip to wait after mouse triggers the 
        /// tooltip before actually showing it.  Leave value as-is if using defaults.</param>
        /// <param name="timeoutTime">Quantity of time for tooltip to stay on screen.  
        /// Leave value as-is if using defaults.</param>
        /// <param name="transitionTime">Quantity of time for tooltip to use to fade-in.  
        /// Leave value as-is if using defaults.</param>
        /// <returns>True if default timing values will always be used, otherwise false.</returns>
        public virtual bool UseDefaultTiming(ref float startTime, ref float timeoutTime, ref float transitionTime)
        {
            bool useDefaults = this.ToolTipUseDefault;
            // When defaults apply, the ref arguments are left exactly as the caller passed them.
            if (!useDefaults)
            {
                startTime = this.ToolTipStartTime;
                timeoutTime = this.ToolTipTimeoutTime;
                transitionTime = this.ToolTipTransitionTime;
            }
            return (useDefaults);
        }

        #endregion ---

        #region Custom helper classes

        /// <summary>
        /// Exposes the native effect list for one window through UIManager.EffectListGeneric.
        /// GetEnumerator returns the list itself, so every enumeration shares the single curIndex
        /// cursor and only one should run at a time. foreach works here through the GetEnumerator
        /// method pattern, even though IEnumerable is not implemented.
        /// </summary>
        public class EffectsList : IEnumerator
        {
            private WindowBase mWin;


            internal EffectsList(WindowBase win)
            {
                this.mWin = win;
            }

            #region Dialog interface, somewhat

            public void Add(Object value)
            {
                // Anything that is not an EffectBase is sent as null by the as cast. The index
                // argument is 0 for every operation except GetValue.
                UIManager.EffectListGeneric(this.mWin, WindowBase.EffectListGenericID.kEffectListAdd, 0, value as EffectBase);
            }

            public void Clear()
            {
                UIManager.EffectListGeneric(this.mWin, WindowBase.EffectListGenericID.kEffectListRemoveAll, 0, null);
            }

            public bool Contains(Object value)
            {
                // A nonzero result from the HasValue operation means the effect is present.
                return (UIManager.EffectListGeneric(this.mWin, WindowBase.EffectListGenericID.kEffectListHasValue, 0, value as EffectBase) != 0);
            }

            public void Remove(Object value)
            {
                UIManager.EffectListGeneric(this.mWin, WindowBase.EffectListGenericID.kEffectListRemove, 0, value as EffectBase);
            }

            public Object this[int index]
            {
                // GetValue returns an int, which is reinterpreted as a uint effect handle and
                // turned back into a wrapper by UIManager.EffectWrapperFromHandle.
                get { return UIManager.EffectWrapperFromHandle((uint)UIManager.EffectListGeneric(this.mWin, WindowBase.EffectListGenericID.kEffectListGetValue, index, null)); }
            }

            public void CopyTo(Array array, int index)
            {
                // Writes from array[index] upward, casting each item to EffectBase in the foreach.
                // Finishing the loop resets the shared cursor to -1.
                int i = index;
                foreach (EffectBase v in this)
                {
                    array.SetValue(v, i);
                    i++;
                }
            }

            public Int32 Count
            {
                // Asked of UIManager on every read, so the value follows live changes to the
                // native list.
                get { return UIManager.EffectListGeneric(this.mWin, WindowBase.EffectListGenericID.kEffectListCount, 0, null); }
            }

            public bool IsSynchronized
            {
                get { return false; }
            }

            public Object SyncRoot
            {
                get { return null; }
            }

            public IEnumerator GetEnumerator()
            {
                return this;
            }

            /// <summary>
            /// -1 means before the first item. MoveNext and Reset return it there.
            /// </summary>
            private int curIndex = -1;

            public Object Current
            {
                get
                {
                    return this[curIndex];
                }
            }

            /// <summary>
            /// Count is re-read on every step. With a count of 2, curIndex goes -1→0 (true), →1
            /// (true), →2 (false, reset to -1), so the next foreach starts from the beginning.
            /// </summary>
            public bool MoveNext()
            {
                this.curIndex++;
                if (this.curIndex < this.Count)
                    return true;

                this.curIndex = -1;
                return false;
            }

            public void Reset()
            {
                this.curIndex = -1;
            }


            #endregion
        }

        /// <summary>
        /// CreateTooltip calls this with the window itself as parent. The callback may change
        /// tooltipPosition through the ref argument.
        /// </summary>
        public delegate Tooltip CreateTooltipCallback(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition);

        #endregion ---
    }
}
#pragma warning restore 1591
