/*
 * Builds a directed graph of forms from transaction rules and finds the shortest chain of links
 * between two forms. Each path that needs no input or output fields, on a step with no send or
 * receive handler, becomes a link from its step's form to the form of the step it leads to. Nodes
 * are kept in ordinal order of form name, and duplicate links are dropped. FindQuickestRoute runs
 * a breadth-first search that stores its state on the nodes themselves. It then walks back from
 * the goal, appending one step per hop to the caller's route.
 */
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ixrinia.ApplicationContext
{
    public class ApplicationGraph
    {
        /// <summary>
        /// Directed edge to another node. It keeps the transaction, step and path names that
        /// produced it, so a route can resolve them again.
        /// </summary>
        public class Link
        {
            internal Node m_Node;
            internal String m_TransactionNameName;
            internal String m_StepName;
            internal String m_PathName;

            internal Link(Node linkTo, String transactionNameName, String stepName, String pathName)
            {
                m_Node = linkTo;
                m_TransactionNameName = transactionNameName;
                m_StepName = stepName;
                m_PathName = pathName;
            }

            public Node LinkToNode { get { return m_Node; } }
            public String TransactionName { get { return m_TransactionNameName; } }
            public String StepName { get { return m_StepName; } }
            public String PathName { get { return m_PathName; } }
        }

        public class Node
        {
            internal String m_FormName;
            /// <summary>
            /// Search distance from the start form. FindQuickestRoute sets it to -1 for unreached
            /// nodes and to 0 for the start.
            /// </summary>
            internal int m_HopCount;
            /// <summary>
            /// Back-pointers set when a search first reaches this node. Every search resets and
            /// overwrites them on all nodes.
            /// </summary>
            internal Link m_PreviousLink;
            internal Node m_PreviousNode;
            internal List<Link> m_Links;

            internal Node()
            {
                m_Links = new List<Link>();
                m_HopCount = 0;
            }
            public String FormName { get { return m_FormName; } internal set { m_FormName = value; } }
            public int HopCount { get { return m_HopCount; } internal set { m_HopCount = value; } }
            public int LinkCount { get { return m_Links.Count; } }
            public Link PreviousLink { get { return m_PreviousLink; } internal set { m_PreviousLink = value; } }
            public Node PreviousNode { get { return m_PreviousNode; } internal set { m_PreviousNode = value; } }
            /// <summary>
            /// Nothing is added when an identical link exists: the same target object by reference
            /// and the same three names. Two links to one node that differ in any name are both
            /// kept.
            /// </summary>
            public void AddLink(Node linkTo, String transactionName, String stepName, String pathName)
            {
                foreach (Link link in m_Links)
                {
                    if ((object.ReferenceEquals(link.LinkToNode, linkTo)) &&
                        (link.TransactionName == transactionName) &&
                        (link.StepName == stepName) &&
                        (link.PathName == pathName))
                        return;
                }
                m_Links.Add(new Link(linkTo, transactionName, stepName, pathName));
            }
        }

        /// <summary>
        /// Used to build the graph and, during a search, to resolve link names back to transaction
        /// paths.
        /// </summary>
        private readonly ITransactionRules m_Transactions;
        private readonly List<Node> m_Nodes;

        public int NodeCount { get { return m_Nodes.Count; } }

        public ApplicationGraph(ITransactionRules transactionRules)
        {
            m_Transactions = transactionRules;
            m_Nodes = new List<Node>();
            foreach (ITransaction transaction in m_Transactions.Transactions)
            {
                Add(transaction);
            }
        }

        public void Add(ITransaction transaction)
        {
            foreach (TransactionStep step in transaction.Steps)
            {
                // Only steps with neither an OnReceive nor an OnSend value give links, and within
                // them only paths with zero input and zero output fields.
                if (String.IsNullOrEmpty(step.OnReceive) && String.IsNullOrEmpty(step.OnSend))
                {
                    foreach (TransactionPath path in step.Paths)
                    {
                        if (path.InputFieldCount == 0 && path.OutputFieldCount == 0)
                        {
                            Add(transaction, step, path);
                        }
                    }
                }
            }
        }

        public void Add(ITransaction transaction, TransactionStep step, TransactionPath path)
        {
            // The source form gets a node even when the next step can't be found; in that case no
            // link is added.
            Node node = Add(step.Form);
            TransactionStep nextStep = transaction.FindStep(path.NextStep);
            if (nextStep == null)
                return;
            Node nextNode = Add(nextStep.Form);
            node.AddLink(nextNode, transaction.Name, step.Name, path.Name);
        }

        /// <summary>
        /// Returns the existing node, or inserts a new one before the first node whose name sorts
        /// ordinally after it. Example: with A and C, adding B stops at i = 1 and inserts there.
        /// Adding D runs to i = 2, equal to the count, so it is appended.
        /// </summary>
        public Node Add(String formName)
        {
            Node node = Find(formName);
            if (node != null)
                return node;
            node = new Node() { FormName = formName };
            int i = -1;
            for (i = 0; i < m_Nodes.Count; i++)
            {
                if (String.CompareOrdinal(m_Nodes[i].FormName, formName) > 0)
                    break;
            }
            if (i < 0 || i >= m_Nodes.Count)
                m_Nodes.Add(node);
            else
                m_Nodes.Insert(i, node);
            return node;
        }

        public void Clear()
        {
            m_Nodes.Clear();
        }

        public Node Find(String formName)
        {
            foreach (Node node in m_Nodes)
            {
                if (node.FormName == formName)
                    return node;
            }
            return null;
        }

        /// <summary>
        /// Returns false when either form has no node, when start and goal are the same form, when
        /// the goal is unreachable, or when a link's transaction, step or path can't be resolved.
        /// </summary>
        public bool FindQuickestRoute(String startFormName, String goalFormName, ref Transaction route)
        {
            bool foundStart = false;
            bool foundGoal = false;
            foreach (Node node in m_Nodes)
            {
                node.PreviousLink = null;
                node.PreviousNode = null;
                node.HopCount = -1;
                if (node.FormName == startFormName)
                {
                    node.HopCount = 0;
                    foundStart = true;
                }
                else if (node.FormName == goalFormName)
                    foundGoal = true;
            }

            if ((!foundStart) || (!foundGoal))
                return false;

            // Layered search: pass j expands each node at distance j and gives every unreached
            // neighbour distance j + 1. Example: with links A to B and B to C, pass 0 sets B to 1
            // and pass 1 sets C to 2. The loop ends at the first pass that finds no node at
            // distance j.
            for (int j = 0; ; j++)
            {
                bool continueSearching = false;
                foreach (Node node in m_Nodes)
                {
                    if (node.HopCount == j && node.HopCount != -1)
                    {
                        continueSearching = true;

                        foreach (Link link in node.m_Links)
                        {
                            Node nextNode = link.LinkToNode;
                            // Only the first visit sets a node's distance and back-pointers, so
                            // each reached node keeps a fewest-hop predecessor.
                            if (nextNode.HopCount == -1)
                            {
                                nextNode.HopCount = j + 1;
                                nextNode.PreviousLink = link;
                                nextNode.PreviousNode = node;
                                if (nextNode.FormName == goalFormName)
                                {
                                    // Steps are appended goal end first: first the form just
                                    // before the goal, last the start form. The goal form gets no
                                    // step.
                                    Link preLink = link;
                                    Node preNode = node;
                                    while (true)
                                    {
                                        ITransaction forRoute = m_Transactions.Find(preLink.TransactionName);
                                        TransactionPath routePath = null;
                                        TransactionStep routeStep = (forRoute == null) ? null :
                                            forRoute.FindStep(preLink.StepName);
                                        if (routeStep != null)
                                            routePath = routeStep.FindPath(preLink.PathName);
                                        Debug.Assert((forRoute != null) && (routeStep != null) && (routePath != null));
                                        if (routePath == null)
                                            return false;
                                        TransactionStep step = route.AddStep(TransactionStep.EnumType.Normal);
                                        step.Form = preNode.FormName;
                                        step.AddPath(routePath);

                                        // The start node is the only reached node with no previous
                                        // node, so the walk ends after adding its step.
                                        if (preNode.PreviousNode == null || node.PreviousLink == null)
                                            return true;

                                        preLink = preNode.PreviousLink;
                                        preNode = preNode.PreviousNode;
                                    }
                                }
                            }
                        }
                    }
                }
                if (!continueSearching)
                    break;
            }
            return false;
        }
    }
}
