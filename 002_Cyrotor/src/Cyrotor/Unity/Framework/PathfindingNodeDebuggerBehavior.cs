/*
 * Draws each outgoing edge of one pathfinding node as a debug line in the gizmo pass, lifted 1.1
 * units on y so it sits above the ground. Inter edges are blue and also get a small cross at their
 * destination; all others are white. Both Node and PositionningService must be assigned, because
 * OnDrawGizmos dereferences them without checks.
 */
namespace Cyrotor.Unity.Framework
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.Gui;
    public class PathfindingNodeDebuggerBehavior : Cyrotor.Unity.Framework.Behaviour
    {
        public PathFindingNode Node;

        public IGlobalPositionningService PositionningService;

        public void OnDrawGizmos()
        {
            List<PathFindingEdge> edges = this.Node.Edges;
            for(int i = 0; i < edges.Count; i++)
            {
                PathFindingEdge edge = edges[i];
                Vector3 from = this.PositionningService.Get3DPosition(this.Node.Position);
                Vector3 to = this.PositionningService.Get3DPosition(edge.Destination.Position);

                from.y += 1.1f;
                to.y += 1.1f;
                UnityEngine.Debug.DrawLine(from, to, edge.Type == PathFindingEdge.EdgeType.Inter ? Color.blue : Color.white);
                if (edge.Type == PathFindingEdge.EdgeType.Inter)
                {
                    // The four corners are offset by 0.1 on x and z, so a-b and c-d form the two
                    // diagonals of a 0.2 by 0.2 cross centred on the destination.
                    Vector3 a = to;
                    a.x -= 0.1f;
                    a.z -= 0.1f;
                    Vector3 b = to;
                    b.x += 0.1f;
                    b.z += 0.1f;
                    Vector3 c = to;
                    c.x += 0.1f;
                    c.z -= 0.1f;
                    Vector3 d = to;
                    d.x -= 0.1f;
                    d.z += 0.1f;
                    // This branch runs only for Inter edges, so the ternary here always picks
                    // blue.
                    UnityEngine.Debug.DrawLine(a, b, edge.Type == PathFindingEdge.EdgeType.Inter ? Color.blue : Color.white);
                    UnityEngine.Debug.DrawLine(c, d, edge.Type == PathFindingEdge.EdgeType.Inter ? Color.blue : Color.white);
                }
            }
         
        }

    }
}
