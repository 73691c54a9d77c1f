/*
 * Declares the callback signature for reporting an on/off status from its sender.
 */
namespace CommUtil.MyControl
{
    public delegate void StatusChangeHandler(object sender, bool status);
}
