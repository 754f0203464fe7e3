/*
 * Base for hosted pages: CanLeave defaults to true; Close raises Closed.
 */
using System;
using System.Windows.Controls;

namespace kcb5tools.Pages
{	
	public class BasePage : Page
	{
		public EventHandler Closed;

		public virtual bool CanLeave()
		{
			return true;
		}

		public void Close()
		{
			Closed?.Invoke(this, EventArgs.Empty);
		}
	}
}
