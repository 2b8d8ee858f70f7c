using System;
namespace Sims3
{
 namespace UI
 {
  /// <summary>
  /// The standard arguments passed into an event handler of the EventDelegate type.
  /// </summary>
  public class UIEventArgs : System.EventArgs
  {
   /// <summary>
   /// Overwrites every field, so one instance can be reused for successive events without values
   /// from the previous event leaking through. Nothing is validated: null windows and null text are
   /// stored as given.
   /// </summary>
   public void Init(uint type, WindowBase srcWin, WindowBase dstWin, int arg1, int arg2, int arg3, float f1, float f2, float f3, float f4, bool result, string text)
   {
    // Cleared first because Init does not take a handled flag; a reused instance would otherwise
    // start already marked handled from its last event.
    mHandled = false;

    mType = type;
    mSourceWindow = srcWin;
    mDestinationWindow = dstWin;
    mArg1 = arg1;
    mArg2 = arg2;
    mArg3 = arg3;
    mF1 = f1;
    mF2 = f2;
    mF3 = f3;
    mF4 = f4;
    mResult = result;
    mText = text;
   }

   /// <summary>
   /// Gets the source window object.
   /// </summary>
   public WindowBase SourceWindow
   {
    // Returns the stored reference, which is null if Init was given null or never called.
    get { return mSourceWindow; }
   }

   /// <summary>
   /// Gets the destination window object.
   /// </summary>
   public WindowBase DestinationWindow
   {
    get { return mDestinationWindow; }
   }

   /// <summary>
   /// Gets the event type.
   /// </summary>
   public uint Type
   {
    get { return mType; }
   }

   /// <summary>
   /// Creates a new UIEventArgs object.
   /// </summary>
   public static UIEventArgs Create()
   {
    // Every field keeps its default (null windows, zero type and numbers, false result, null text)
    // until Init is called, so handlers must not read an instance that was created but not yet
    // filled in.
    UIEventArgs resultObject = new UIEventArgs();
    return resultObject;
   }

   /// <summary>
   /// Whether the event has been handled.
   /// </summary>
   protected bool mHandled;

   /// <summary>
   /// The source window this event was sent from.
   /// </summary>
   protected WindowBase mSourceWindow;

   /// <summary>
   /// The destination window this event is sent to.
   /// </summary>
   protected WindowBase mDestinationWindow;

   /// <summary>
   /// The type of event that was fired.
   /// </summary>
   protected uint mType;

   /// <summary>
   /// The first integer argument sent in as part of the UIMessage associated with this event.
   /// </summary>
   protected int mArg1;

   /// <summary>
   /// The second integer argument sent in as part of the UIMessage associated with this event.
   /// </summary>
   protected int mArg2;

   /// <summary>
   /// The third integer argument sent in as part of the UIMessage associated with this event.
   /// </summary>
   protected int mArg3;

   /// <summary>
   /// The first float argument sent in as part of the UIMessage associated with this event.
   /// </summary>
   protected float mF1;

   /// <summary>
   /// The second float argument sent in as part of the UIMessage associated with this event.
   /// </summary>
   protected float mF2;

   /// <summary>
   /// The third float argument sent in as part of the UIMessage associated with this event.
   /// </summary>
   protected float mF3;

   /// <summary>
   /// The fourth float argument sent in as part of the UIMessage associated with this event.
   /// </summary>
   protected float mF4;

   /// <summary>
   /// The boolean result sent in as part of the UIMessage associated with this event.
   /// </summary>
   protected bool mResult;

   /// <summary>
   /// The text sent in as part of the UIMessage associated with this event.
   /// </summary>
   protected string mText;
  }
 };
}
