/// <summary>
/// Operation applied to the cadastral map: Connect, Disconnect or Proxy.
/// </summary>
public enum CadastralMapOperation
{
	Connect,
	Disconnect,
	Proxy
}
