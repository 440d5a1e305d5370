/*
 * Shared delegate types: a parameterless callback and a byte-buffer handler.
 */
namespace bravevex
{
    public delegate void method_invoker_delegate();
    public delegate void message_received_delegate(byte[] bytes_buffer);
}
