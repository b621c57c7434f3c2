/*
 * Each negated member is the bitwise complement of its positive one, so Ne is -2 and ~Ne is Eq.
 */
namespace Aras.Client.Controls
{
    internal enum Operation
    {
        Eq = 1,
        Ne = ~Eq, 
        Like = 2, 
        NotLike = ~Like, 
        Null = 3, 
        NotNull = ~Null,
        Between = 4, 
        NotBetween = ~Between,
        Lt = 5,
        Ge = ~Lt,
        Le = 6,
        Gt = ~Le
    }
}
