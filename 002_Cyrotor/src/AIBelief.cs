/*
 * Holds an AI belief tagged with an owner empire index and a subject empire index, plus a
 * persistance counter. Update lowers the counter by one per call until it reaches zero, at which
 * point IsDeprecated turns true. The belief round-trips through XML attributes.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AIBelief : IXmlSerializable
{
	public AIBelief()
	{
		this.persistance = 1;
		this.EmpireIndex = 0;
		this.BeliefEmpireOwner = 0;
	}

	public AIBelief(int persistance, int indexOfEmpireOwner, int empireIndex)
	{
		this.persistance = persistance;
		this.BeliefEmpireOwner = indexOfEmpireOwner;
		this.EmpireIndex = empireIndex;
	}

    ~AIBelief()
    {
    }

    public int BeliefEmpireOwner {get; private set;}

    public int EmpireIndex {get; private set;}

    public override bool Equals(object obj)
    {
        return false;
    }

    public override int GetHashCode()   
    {
        return 0;
    }
	public bool IsDeprecated()
	{
		return this.persistance == 0;
	}

	public virtual void ReadXml(XmlReader reader)
	{
		// Reads the same attribute names WriteXml writes; the AssemblyQualifiedName attribute is
		// not read here.
		this.persistance = reader.GetAttribute<int>("Persistance");
		this.BeliefEmpireOwner = reader.GetAttribute<int>("EmpireOwner");
		this.EmpireIndex = reader.GetAttribute<int>("EmpireIndex");
		reader.ReadStartElement();
	}

	public void Update()
	{
		// The counter stops at zero instead of going negative; with the default persistance of 1,
		// one Update call deprecates the belief.
		this.persistance = ((this.persistance == 0) ? 0 : (--this.persistance));
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<string>("AssemblyQualifiedName", GetType().AssemblyQualifiedName);
		writer.WriteAttributeString<int>("Persistance", this.persistance);
		writer.WriteAttributeString<int>("EmpireOwner", this.BeliefEmpireOwner);
		writer.WriteAttributeString<int>("EmpireIndex", this.EmpireIndex);
	}

	// Fields
	protected int persistance;
}
