using System.Collections.Generic;
using UnityEngine;

namespace AStar
{
    /// <summary>
    /// A world net read from a mission's net_/reg_ block: AI path nodes or region corners, and the
    /// links between them.
    /// </summary>
    public class Net
    {
        public enum NetType { AINet, Region }
        public NetType netType;
        public string name;
        public LinkedList<Node> nodes = new LinkedList<Node>();
        public LinkedList<Connection> connections = new LinkedList<Connection>();

        /// <summary>
        /// The node of this net nearest to point, or null for an empty net. With onlyCoordinates,
        /// only nodes that carry coordinates count.
        /// </summary>
        public Node ClosestNode(Vector3 point, bool onlyCoordinates = false)
        {
            Node best = null;
            float bestDist = Mathf.Infinity;
            foreach (Node n in nodes)
            {
                if (onlyCoordinates && !n.hasCoordinates)
                    continue;
                float d = Vector3.Distance(n.position, point);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = n;
                }
            }
            return best;
        }

        /// <summary>
        /// The net that holds the node nearest to point, or null when no net has a node.
        /// </summary>
        public static Net ClosestToPoint(IEnumerable<Net> nets, Vector3 point, bool onlyCoordinates)
        {
            Net best = null;
            float bestDist = Mathf.Infinity;
            if (nets != null)
                foreach (Net net in nets)
                {
                    Node n = net.ClosestNode(point, onlyCoordinates);
                    if (n != null)
                    {
                        float d = Vector3.Distance(n.position, point);
                        if (d < bestDist)
                        {
                            bestDist = d;
                            best = net;
                        }
                    }
                }
            return best;
        }
    }

    /// <summary>
    /// One point of a net. strangeIndex lists the indices of the nodes it links to.
    /// </summary>
    public class Node
    {
        public Net net;
        public Vector3 position;
        public int[] strangeIndex;
        public bool hasCoordinates;
        public string nameInArray;
        public int myIndex;
        public string name;
        public string auxname;
        public int arrangenodes;
        public LinkedList<Node> neighbors = new LinkedList<Node>();

        public Node(Net owner, Vector3 pos)
        {
            net = owner;
            position = pos;
        }
    }

    public class Connection
    {
        public Node a;
        public Node b;
    }

    /// <summary>
    /// A route over a net for one follower. currentPath holds the nodes still to reach, the next
    /// one last, so the follower pops from the end as it arrives.
    /// </summary>
    public class Path
    {
        public GameObject following;
        public float checkDistance;
        public LinkedList<Node> currentPath = new LinkedList<Node>();

        public Path(GameObject follower, float reachDistance)
        {
            following = follower;
            checkDistance = reachDistance;
        }

        /// <summary>
        /// A* from the node nearest to start to the node nearest to end, with straight-line
        /// distance as both step cost and estimate. No route leaves currentPath empty.
        /// </summary>
        public void BuildPath(Vector3 start, Vector3 end, Net net)
        {
            currentPath.Clear();
            Node startNode = net.ClosestNode(start);
            Node goal = net.ClosestNode(end);
            if (startNode == null || goal == null)
                return;

            Dictionary<Node, float> gScore = new Dictionary<Node, float>();
            Dictionary<Node, float> fScore = new Dictionary<Node, float>();
            Dictionary<Node, Node> cameFrom = new Dictionary<Node, Node>();
            HashSet<Node> closed = new HashSet<Node>();
            List<Node> open = new List<Node>();
            gScore[startNode] = 0f;
            fScore[startNode] = Vector3.Distance(startNode.position, goal.position);
            open.Add(startNode);

            while (open.Count > 0)
            {
                Node current = open[0];
                foreach (Node o in open)
                    if (fScore[o] < fScore[current])
                        current = o;
                if (current == goal)
                {
                    // Walking back from the goal and adding each node at the end leaves the first
                    // step last.
                    for (Node n = goal; n != null; cameFrom.TryGetValue(n, out n))
                        currentPath.AddLast(n);
                    return;
                }
                open.Remove(current);
                closed.Add(current);
                foreach (Node nb in current.neighbors)
                {
                    if (closed.Contains(nb))
                        continue;
                    float tentative = gScore[current] + Vector3.Distance(current.position, nb.position);
                    float known;
                    if (!gScore.TryGetValue(nb, out known) || tentative < known)
                    {
                        cameFrom[nb] = current;
                        gScore[nb] = tentative;
                        fScore[nb] = tentative + Vector3.Distance(nb.position, goal.position);
                        if (!open.Contains(nb))
                            open.Add(nb);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the next node once the follower is within checkDistance of it on the ground plane.
        /// </summary>
        public void Update()
        {
            if (following == null)
                return;
            while (currentPath.Count > 0)
            {
                Vector3 d = currentPath.Last.Value.position - following.transform.position;
                d.y = 0f;
                if (d.magnitude > checkDistance)
                    break;
                currentPath.RemoveLast();
            }
        }
    }
}
