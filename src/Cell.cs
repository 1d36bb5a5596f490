/*
 * Holds a row and column index pair as two public fields.
 */
namespace Pub_Class
{
    public class Cell
    {        
        public int Row;
        public int Col;
    }
}
