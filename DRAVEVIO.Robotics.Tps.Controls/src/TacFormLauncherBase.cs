/*
 * A pressable control that opens and hides a popup form which a subclass supplies. The form is
 * built once by CreateForm and then reused: a mouse-down on the launcher either shows it at
 * GetNewFormPos or hides it. The form can also be closed from elsewhere, when it raises
 * CustomClosed, when it deactivates, or when TafReflector's close request fires. Those paths
 * unhook the handlers and go through Form_CustomClosed and CloseForm. The flags _pressed,
 * _closedByTaf and _customClosed share state across all of these paths and decide what the next
 * click does.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public abstract class TacFormLauncherBase:TpsControl,IPendingEventHandlerObjects
    {
        /// <summary>
        /// Created lazily by the first AddPendingObject, and always accessed under
        /// _lockPendingObjects.
        /// </summary>
        private ArrayList _pendingObjects;
        private object _lockPendingObjects = new object();
        /// <summary>
        /// Closing only hides this form; it is disposed only together with the launcher.
        /// </summary>
        private TafFormBase _form;
        /// <summary>
        /// Captured only when the form is first created, then reused for the topmost placement on
        /// every later opening.
        /// </summary>
        private uint _hwndForm;
        private bool _pressed;
        /// <summary>
        /// Set when the form closes through Deactivate or TafReflector, so a mouse-down that
        /// arrives before the next repaint takes the close branch instead of reopening.
        /// </summary>
        private bool _closedByTaf;
        private bool _customClosed;
        private Timer _timer;

        public TacFormLauncherBase()
        {
            try
            {
                _pressed=false;
                _closedByTaf=false;
                _form=null;
                _customClosed=false;

                // The timer is one-shot: Timer_Tick_Activate disables it before doing its work.
                _timer = new Timer();
                _timer.Tick += new EventHandler(Timer_Tick_Activate);
                _timer.Interval = 50;

                this.Name = "TacFormLauncherBase";
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"TacFormLauncherBase",ex);
            }
        }

        /// <summary>
        /// Called only while _form is null, so each launcher asks for one form during its lifetime.
        /// </summary>
        protected abstract TafFormBase CreateForm();

        protected abstract Point GetNewFormPos();

        private void CreateFormInt()
        {
            try
            {
                // Starts true so a newly created form always gets Notify(true); a reused form gets
                // it only if it was invisible.
                bool hidden=true;

                if(_form!=null)
                {
                    hidden=!_form.Visible;
                    _form.Location=GetNewFormPos();
                    _form.Visible=true;
                }
                else
                {
                    _form=CreateForm();
                    if(Environment.OSVersion.Platform!=PlatformID.WinCE)
                    {
                        // The property is looked up by reflection and checked for null, so form
                        // types that lack ShowInTaskbar are tolerated.
                        System.Reflection.PropertyInfo prop=_form.GetType().GetProperty("ShowInTaskbar");
                        if(prop!=null)
                        {
                            prop.SetValue(_form,false,null);
                        }
                    }
                    // The form is shown and focused before AdaptGetActiveWindow runs, so the
                    // handle captured is the form's own.
                    _form.Show();
                    _form.Location=GetNewFormPos();
                    _form.Focus();
                    _hwndForm=AdaptGetActiveWindow();
                }

                // These handlers are attached on every opening; DisableEvents detaches them when
                // the form is closed from outside.
                _form.CustomClosed+=new EventHandler(Form_CustomClosed);
                _form.Deactivate+=new EventHandler(Form_Closed);
                TafReflector.CloseTafForm.Add(this,new EventHandler(Form_Closed));

                if(Environment.OSVersion.Platform!=PlatformID.WinCE)
                {
                    Application.DoEvents();
                }

                // OnMouseDown sets _pressed before calling here, so on the click path the form is
                // always raised.
                if(_pressed)
                {
                    TafReflector.DecactivateTafCloseButton();
                    int hwndTopmost = -1;
                    const int SWP_NOMOVE = 0x2;
                    const int SWP_NOSIZE = 0x1;
                    // hwndTopmost -1 combined with SWP_NOMOVE and SWP_NOSIZE changes only the Z
                    // order, which keeps the location from GetNewFormPos.
                    AdaptSetWindowPos(_hwndForm, (uint)hwndTopmost, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
                }

                if(hidden)
                {
                    _form.Notify(true);
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"CreateFormInt",ex);
            }
        }

        /// <summary>
        /// Removing a freshly built delegate works because delegate equality compares the target
        /// and the method.
        /// </summary>
        private void DisableEvents()
        {
            try
            {
                _form.CustomClosed-=new EventHandler(Form_CustomClosed);
                _form.Deactivate-=new EventHandler(Form_Closed);
                _form.LostFocus-=new EventHandler(Form_Closed);
                TafReflector.CloseTafForm.Remove(this,new EventHandler(Form_Closed));
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"DisableEvents",ex);
            }
        }

        /// <summary>
        /// This is the form's CustomClosed handler, and Form_Closed and CloseLater also call it
        /// directly.
        /// </summary>
        private void Form_CustomClosed(object sender,EventArgs e)
        {
            try
            {
                _customClosed=true;

                CloseForm();
                Invalidate();
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"Form_CustomClosed",ex);
            }
        }

        private void CloseLater(object state)
        {
            try
            {
                // CloseLater runs on a thread-pool thread, so Invoke marshals the close onto the
                // control's UI thread.
                Invoke(new EventHandler(Form_CustomClosed),new object[]{_form,EventArgs.Empty});
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this,"CloseLater",ex);
            }
        }

        /// <summary>
        /// Shared handler for the form's Deactivate event and TafReflector's close request.
        /// </summary>
        private void Form_Closed(object sender,EventArgs e)
        {
            try
            {
                _closedByTaf=true;

                DisableEvents();

                if(Environment.OSVersion.Platform!=PlatformID.WinCE)
                {
                    // On the desktop the close is queued instead of running inside the
                    // deactivation handler itself.
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CloseLater));
                    TafReflector.ActivateTafCloseButton();
                }
                else
                {
                    // On WinCE the form is closed synchronously.
                    Form_CustomClosed(_form,EventArgs.Empty);
                    if(!_customClosed)
                    {
                        _timer.Enabled=true;
                    }
                    else
                    {
                        TafReflector.ActivateTafCloseButton();
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"Form_Closed",ex);
            }
        }

        /// <summary>
        /// Hides the form rather than disposing it. Notify(false) fires only if the form was
        /// visible, so repeated closes report only once.
        /// </summary>
        private void CloseForm()
        {
            try
            {
                if(_form!=null)
                {
                    bool visible=_form.Visible;
                    _form.Visible=false;

                    if(visible)
                    {
                        _form.Notify(false);
                    }
                }

                if(_pressed)
                {
                    _pressed=false;
                }

                Invalidate();
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"CloseForm",ex);
            }
        }

        private void Timer_Tick_Activate(object sender,EventArgs e)
        {
            try
            {
                _timer.Enabled=false;
                TafReflector.ActivateTafCloseButton();
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"Timer_Tick_Activate",ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed guard turns a second Dispose into a no-op, and base.Dispose is
                // reached only inside it.
                if(!IsDisposed)
                {
                    if(_form!=null)
                    {
                        _form.Dispose();
                    }

                    _timer.Dispose();

                    base.Dispose(disposing);
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"Dispose",ex);
            }
        }

        protected bool Pressed
        {
            get
            {
                return _pressed;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // Once the launcher is drawn unpressed, the outside-close marker is cleared so the
                // next click opens the form again.
                if(!_pressed)
                {
                    _closedByTaf=false;
                }

                base.OnPaint(e);
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this,"OnPaint",ex);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                Cursor.Current=Cursors.WaitCursor;
                // First click: _pressed and _closedByTaf are both false, so the form opens. Second
                // click: _pressed is true, so the form is hidden. If the form was closed from
                // outside and no repaint has happened yet, _closedByTaf routes the click to
                // hiding.
                if(!_pressed && !_closedByTaf)
                {
                    _pressed=true;
                    _customClosed=false;
                    this.Refresh();
                    CreateFormInt();
                }
                else
                {
                    _pressed=false;
                    this.Refresh();
                    CloseForm();
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this,"OnMouseDown",ex);
            }
            finally
            {
                // The finally block restores the cursor even when opening or closing throws.
                Cursor.Current=Cursors.Default;
            }
        }

        [DllImport ("AdaptBase.dll")]
        private static extern uint AdaptGetActiveWindow();

        [DllImport ("AdaptBase.dll")]
        private static extern int AdaptSetWindowPos(uint hWnd,uint hWndInsertAfter,int X,int Y,int cx,int cy,int uFlags);

        #region IPendingEventHandlerObjects Members

        void IPendingEventHandlerObjects.AddPendingObject(object obj)
        {
            lock(_lockPendingObjects)
            {
                if (_pendingObjects==null)
                {
                    _pendingObjects=new ArrayList();
                }
                // The same object may be added more than once; each Remove drops only one entry.
                _pendingObjects.Add(obj);
            }
        }

        void IPendingEventHandlerObjects.RemovePendingObject(object obj)
        {
            lock(_lockPendingObjects)
            {
                if (_pendingObjects!=null)
                {
                    // ArrayList.Remove does nothing when the object is not in the list.
                    _pendingObjects.Remove(obj);
                }
            }

        }

        #endregion
    }
}
