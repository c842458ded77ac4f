namespace ProceduralDungeon
{
    /// <summary>
    /// 遍历 Graph 时的访问者：先访问房间，再访问由它出发的边（d1 为 null 表示未连接的门）
    /// </summary>
    public interface IVisitor<V, D>
    {
        void VisitVertex(V vertex);

        void VisitEdge(D d0, D d1);
    }
}
