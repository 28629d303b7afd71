// Stand-in for NamedPipeServerStream.NetFrameworkVersion (NamedPipeServerStreamConstructors.New),
// which no registry serves. .NET's NamedPipeServerStreamAcl.Create takes the same arguments and
// does the work.
namespace System.IO.Pipes
{
    public static class NamedPipeServerStreamConstructors
    {
        public static NamedPipeServerStream New(string pipeName, PipeDirection direction, int maxNumberOfServerInstances,
            PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize,
            PipeSecurity pipeSecurity, HandleInheritability inheritability, PipeAccessRights additionalAccessRights)
        {
            return NamedPipeServerStreamAcl.Create(pipeName, direction, maxNumberOfServerInstances, transmissionMode,
                options, inBufferSize, outBufferSize, pipeSecurity, inheritability, additionalAccessRights);
        }
    }
}
