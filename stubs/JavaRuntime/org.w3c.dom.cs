// Replacement of the Java runtime (org.w3c.dom) for the translated decrypter: the three interfaces its uncalled getTagValue names.
namespace org.w3c.dom
{
    public interface Node
    {
        NodeList getChildNodes();
        string getNodeValue();
    }

    public interface NodeList
    {
        Node item(int index);
    }

    public interface Element : Node
    {
        NodeList getElementsByTagName(string name);
    }
}
