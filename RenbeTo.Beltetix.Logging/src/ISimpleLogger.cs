/*
 * Declares the COM-visible logging surface with fixed dispatch ids, so callers reach each member
 * by number. It covers messages at five levels, naming via Init, level checks and a context stack.
 * Level checks are int properties rather than bool; the implementing class returns 1 for enabled
 * and 0 otherwise.
 */
using System.Runtime.InteropServices;
namespace RenbeTo.Beltetix.Logging
{
	[ComVisible(true)]
    [GuidAttribute("0100FFC9-2409-43F1-8BAC-7D0643B6159E") ]
    public interface ISimpleLogger
    {
        [DispId(1)]
        void Info(string sMessage);

        [DispId(2)]
        void Error(string sMessage);

        [DispId(3)]
        void Warn(string sMessage);

        [DispId(4)]
        void Debug(string sMessage);

        [DispId(5)]
        void Init(string sApplicationName);

        [DispId(6)]
        int IsDebugEnabled
        {
            get;
        }

        [DispId(7)]
        int IsInfoEnabled
        {
            get;
        }

        [DispId(8)]
        int IsWarnEnabled
        {
            get;
        }

        [DispId(9)]
        int IsErrorEnabled
        {
            get;
        }

        [DispId(10)]
        int IsFatalEnabled
        {
            get;
        }

        [DispId(11)]
        void Fatal(string sMessage);

        [DispId(12)]
        void PushContext(string sContext);

        [DispId(13)]
        void PopContext();
    }
}
