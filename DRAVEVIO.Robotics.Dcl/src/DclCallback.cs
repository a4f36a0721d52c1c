/*
 * Declares CallbackHandler, a void delegate taking a sender and an untyped argument object.
 */
using Microsoft.Win32 ;

namespace DRAVEVIO.Robotics.Dcl
{
    public delegate void CallbackHandler( object sender,
                                          object Args ) ;

}
