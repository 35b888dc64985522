/*
 * Base for AI helpers, with coroutine-style Initialize and Load steps that subclasses chain with
 * yield return. Release clears the game set by Initialize. XML writing stores the runtime type's
 * assembly-qualified name, while reading consumes only the start element. BindService iterators
 * wait across steps until a service appears in the container.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;

public class AIHelper : IXmlSerializable
{
    #region Constructors

    public AIHelper()
    {
    }

    ~AIHelper()
    {
    }

    #endregion Constructors

    #region Properties

    protected Game Game { get; private set; }

    #endregion Properties

    #region Instance Methods

    public virtual IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
    {
        this.Game = game;
        yield break;
    }

    public virtual IEnumerator Load(Game game)
    {
        yield break;
    }

    public virtual void ReadXml(XmlReader reader)
    {
        // Reads only the start element; subclasses such as the AI data repository read their child
        // elements after calling this.
        reader.ReadStartElement();
    }

    public virtual void Release()
    {
        this.Game = null;
    }

    public virtual void RunAIThread()
    {
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        // Uses the runtime type, so a subclass writes its own name, not AIHelper's.
        writer.WriteAttributeString("AssemblyQualifiedName", this.GetType().AssemblyQualifiedName);
    }

    #endregion Instance Methods

    #region Methods

    /// <summary>
    /// Yields null each step until the container returns a T; the found service is neither stored
    /// nor returned.
    /// </summary>
    protected IEnumerator BindService<T>(IServiceContainer serviceProvider) where T : class, IService
    {
        if (serviceProvider == null)
        {
            // The check sits in an iterator body, so it throws when the iterator is first
            // advanced, not when BindService is called.
            throw new ArgumentNullException("The specified service provider is null.");
        }

        T service = serviceProvider.GetService<T>();
        while (service == null)
        {
            yield return null;
            service = serviceProvider.GetService<T>();
        }
    }

    protected IEnumerator BindService<T>(IServiceContainer serviceProvider, Action<T> action) where T : class, IService
    {
        if (serviceProvider == null)
        {
            throw new ArgumentNullException("The specified service provider is null.");
        }

        T service = serviceProvider.GetService<T>();
        while (service == null)
        {
            yield return null;
            service = serviceProvider.GetService<T>();
        }
        // A null action just waits for the service.
        if (action != null)
        {
            action(service);
        }
    }

    #endregion Methods
}
