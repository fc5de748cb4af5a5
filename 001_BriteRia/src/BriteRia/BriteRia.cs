namespace BriteRia
{
}
