/*
 * A combo box that keeps a second ObjectCollection of values alongside its display Items, matched
 * by index: the value for item i is ItemsValue[i]. The attributes let the designer edit and
 * serialize ItemsValue as a list of strings.
 */
namespace CommUtil.ToolKit
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Drawing.Design;

  public class ComboBoxWithValues : ComboBox
  {
    private ObjectCollection mValues;
    public ComboBoxWithValues()
    {
      // owned by a combo box that is never shown, so the values never reach this one's list
      mValues = new ObjectCollection(new ComboBox());
    }
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Editor("System.Windows.Forms.Design.ListControlStringCollectionEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
    [Localizable(true)]
    [MergableProperty(false)]
    public ObjectCollection ItemsValue
    {
      get
      {
        return mValues;
      }
      set
      {
        mValues.Clear();

        if ( value != null && value.Count > 0 )
        {
          foreach ( var item in value )
          {
            mValues.Add( item );
          }
        }
      }
    }

    /// <summary>
    /// Returns the value at SelectedIndex, or null when nothing is selected. It requires ItemsValue
    /// to hold an entry for every item.
    /// </summary>
    public Object SelectedItemValue
    {
      get
      {
        Object result = null;
        if ( SelectedIndex >= 0 )
          result = mValues[SelectedIndex];

        return result;
      }
    }
  }
}
