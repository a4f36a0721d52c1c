namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    //Callback asynchronous to notify when calling methods is done ..
    public delegate void MethodReadyEventHandler(object sender, MethodReadyEventArgs e);

    //Callback function to run a set of parameters on a function on the controller
    public delegate MethodReadyEventArgs RunMethodDelegate(Method method, MethodParameterCollection parameters);

    //Callback function to Change the values on the controller according to the result
    public delegate void CommitMethodDelegate(Method method, MethodReadyEventArgs result);
}
