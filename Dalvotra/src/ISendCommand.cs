/*
 * Contract that sends a command object and returns a ResponseObject; the Atmel and Trav variants
 * also take an explicit host IP.
 */
namespace Dalvotra
{
    public interface ISendCommand
    {
        ResponseObject SendCommand(CommandObject commandObject);
        ResponseObject SendCommandAtmel(CommandG3 commandObject, string hostIP);
        ResponseObject SendCommandTrav(CommandTrav commandObject, string hostIP);
    }
}
