using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PELRARA
{
    static class VisualHelper
    {
        // The first element below parent (visual tree, and logical tree for parts not yet laid
        // out) of type T whose Name is name; null when there is none.
        public static T FindChildByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            if (parent == null)
                return null;
            HashSet<DependencyObject> seen = new HashSet<DependencyObject> { parent };
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                List<DependencyObject> children = new List<DependencyObject>();
                if (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
                {
                    int count = VisualTreeHelper.GetChildrenCount(current);
                    for (int i = 0; i < count; i++)
                        children.Add(VisualTreeHelper.GetChild(current, i));
                }
                foreach (object child in LogicalTreeHelper.GetChildren(current))
                {
                    if (child is DependencyObject d)
                        children.Add(d);
                }
                foreach (DependencyObject child in children)
                {
                    if (!seen.Add(child))
                        continue;
                    if (child is T element && element.Name == name)
                        return element;
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
