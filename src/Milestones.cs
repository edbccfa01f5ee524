/*
 * Tracks progress as a tree of milestones. A milestone is complete once all its targets are
 * complete. It is active only when it has been discovered, is not yet complete, and every one of
 * its children is complete.
 */
using System;
using System.Collections.Generic;

using System.Linq;


public class Milestone
{
    public bool IsDiscovered { get; set; }
    public bool IsActive
    {
        get
        {
            if(IsDiscovered == true && !IsComplete && ChildMilestones.Count > 0)
            {
                return ChildMilestones.Count == this.ChildMilestones.Where(r => r.IsComplete == true).Count();
            }
            return false;
        }
    }
    /// <summary>
    /// An empty Targets list compares 0 == 0, so a milestone without targets counts as complete and
    /// so is never active.
    /// </summary>
    public bool IsComplete
    {
        get
        {
            return Targets.Count == this.Targets.Where(t => t.IsComplete == true).Count();
        }
    }

    public List<Milestone> ChildMilestones = new List<Milestone>();
    public List<MilestoneTarget> Targets = new List<MilestoneTarget>();
}

public class MilestoneTarget
{
    public bool IsComplete { get; set; }

}
