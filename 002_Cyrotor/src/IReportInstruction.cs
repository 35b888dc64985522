/// <summary>
/// Binary round trip: Unpack must read fields in the same order that Pack wrote them.
/// </summary>
public interface IReportInstruction
{
  void Pack(System.IO.BinaryWriter writer);

  void Unpack(System.IO.BinaryReader reader);
}
