/*
 * Quick-bar entry for the task panel. It keeps the RAPID and controller handles, supplies the bar
 * icons and builds a TpsTaskForm on request. The form created last is kept in _qfrm so that
 * Dispose can release it.
 */
using System;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public class TpsTaskSet : TpsQuickObject
	{
		private TpsResourceManager _tpsRM;
		/// <summary>
		/// Replaced by each CreateOption call and disposed by Dispose.
		/// </summary>
		private TpsTaskForm _qfrm = null;
		private Controller _dclController;
		private Rapid _dclRapid;


		public TpsTaskSet(Rapid dclRapid, Controller dclController) 
		{
			try 
			{
				_tpsRM = new TpsResourceManager();
				_dclRapid  = dclRapid; 
				_dclController = dclController;
			}
			catch (GeneralException e) 
			{
				ExceptionHelp.ReThrowException(this, "TpsSpeedSet", e);
			} 
			catch (Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "TpsSpeedSet", ex);
			}
		}

		public override void Dispose() 
		{
			try 
			{
				if (_qfrm != null)
				{
					_qfrm.Dispose();
				}
			}
			catch (Exception e) 
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}

		/// <summary>
		/// Loads both bar images from the resource manager.
		/// </summary>
		public override void AddActiveUpAndDownImage() 
		{		
			try 
			{ 
				UpImage = _tpsRM.GetImage("TpsQuickSetTaskPanelUp.gif");    
				DownImage = _tpsRM.GetImage("TpsQuickSetTaskPanelDown.gif"); 
			}
			catch(GeneralException ge) 
			{
				ExceptionHelp.ReThrowException(this, "AddActiveUpAndDownImage", ge);
			} 
			catch(Exception ex2) 
			{
				ExceptionHelp.GenerateException(this, "AddActiveUpAndDownImage", ex2);
			}
		}

		public override void Init() 
		{
		}
		
		public override TpsQuickSetBase CreateOption(Control sender, Control QuickB) 
		{			
			try 
			{
				Rectangle r = new Rectangle(0,0,0,0);
				r = sender.RectangleToScreen(sender.ClientRectangle);
				// Vertical middle of the sender relative to the quick bar top: a sender at screen
				// y 300 and 40 high with QuickB.Top 100 gives 300 + 20 - 100 = 220.
				int connectY = r.Y + sender.Height/2 - QuickB.Top;
				TpsQuickSetBase.TpsQuickBarInfo tpsQBarInfo;
				// The quick bar's left and top are passed along so that the form can place itself
				// against the bar.
				tpsQBarInfo = new TpsQuickSetBase.TpsQuickBarInfo(connectY,
					QuickB.Left,QuickB.Top,
					384);
				
				_qfrm = new TpsTaskForm(_dclRapid, _dclController,TpsQuickSetBase.TpsQuickFormModes.Small,
					tpsQBarInfo);
				return _qfrm;
			} 
			catch (Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "CreateOption", ex);
				// The original exception is rethrown after GenerateException, so a caller never
				// receives a partly built form.
				throw;
			}
		}
	}
}
