/*
 * Pairs one UnPackNode entry with a 64-bit offset stored alongside it.
 */
namespace UnPack
{
    public struct BlockNode
    {
        public UnPackNode packNode;
        public ulong uOffset;

        public BlockNode(UnPackNode node, ulong uOffset)
        {
            this.packNode = node;
            this.uOffset = uOffset;
        }
    }
}
