// Stand-in for netDxf's layer table entry: only the members SolriTia.CADTools calls.
namespace netDxf.Tables
{
    public class Layer
    {
        public Layer(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
