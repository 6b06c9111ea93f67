/*
 * A checkbox bound to one ComponentLayerInfo: it takes its caption and starting check state from
 * it and keeps the object for lookup.
 */
using System.Windows.Forms;

namespace Mango.Views
{
	public class ComponentCheckBox : CheckBox
	{
		public ComponentCheckBox(ComponentLayerInfo info)
		{
			_SetField(info);
			Name = "ComponentCheckBox";
			Text = info.Name;
			Checked = info.Visible;
			// An ampersand in a component name then shows as typed instead of marking an access
			// key.
			this.UseMnemonic = false;
		}


		#region Settings
		public ComponentLayerInfo ComponentInfo
		{
			get { return m_ComponentInfo; }
		}
		private void _SetField(ComponentLayerInfo val)
		{
			m_ComponentInfo = val;
		}
		#endregion
		#region Custom setter complements
		private ComponentLayerInfo m_ComponentInfo = null;
		#endregion
	}
}
