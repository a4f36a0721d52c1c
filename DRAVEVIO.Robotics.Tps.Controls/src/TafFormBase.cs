/*
 * Base for the launcher's popup forms. It is borderless with no control box, it reports visibility
 * changes to TafReflector through Notify, and it exposes CustomClosed, which subclasses raise
 * through OnCustomClosed so the launcher can hide the form.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;


namespace DRAVEVIO.Robotics.Tps.Controls
{
    public abstract class TafFormBase:Form
    {
        public event EventHandler CustomClosed;

        private string _name="TafFormBase";

        public TafFormBase()
        {
            try
            {
                this.Name=_name;

                InitializeComponent();

                FormBorderStyle=FormBorderStyle.None;
                ControlBox=false;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "TafFormBase", e);
            }
        }

        private void InitializeComponent()
        {
            this.Text="TafFormBase";
        }

        /// <summary>
        /// Sends the visibility as the text of bool.ToString, and is virtual so subclasses can add
        /// their own handling.
        /// </summary>
        public virtual void Notify(bool bVisible)
        {
            try
            {
                TafReflector.SendTafReflectorMessage(new TafReflectionMessage("TafFormBase.Notify",bVisible.ToString()));
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this,"Notify",ex);
            }
        }

        protected void OnCustomClosed(EventArgs e)
        {
            try
            {
                // The null check avoids raising the event when there are no subscribers.
                if(CustomClosed!=null)
                {
                    CustomClosed(this,e);
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"OnCustomClosed",ex);
            }
        }
    }
}
