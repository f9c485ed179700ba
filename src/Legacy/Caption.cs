namespace Ixtelio.Tapir.Legacy {
    sealed partial class Caption {
        /// <summary>
        /// Block positions in 6 px units, one row a block. The first six are the square mark left
        /// of the text; the rest, drawn 78 px further right, end the line at the caption's right edge.
        /// </summary>
        static readonly int[,] Blocks={{0,0},{1,0},{2,0},{0,1},{1,1},{2,1},{33,1},{34,1},{35,1}};
    }
}
