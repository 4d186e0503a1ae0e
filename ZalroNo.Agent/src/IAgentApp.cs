/*
 * Describes an app the agent hosts: its name, instructions, work folder, root objects, readings
 * and the MCP tools it offers.
 */
using ModelContextProtocol.Server;
namespace ZalroNo.Agent;
public enum InputKind { Number, Text, Toggle, Choice }
public interface IAgentApp
{
    string Name { get; }
    string Instructions { get; }
    string WorkFolder { get; }
    IEnumerable<KeyValuePair<string, object>> Roots();
    IReadOnlyDictionary<string, string> Readings();
    IEnumerable<McpServerTool> Tools(AgentHost host);
}
