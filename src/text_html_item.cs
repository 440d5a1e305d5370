/*
 * Base for objects that carry an HTML fragment, a name and a bookmark, plus an ordered list of
 * child items. Subclasses set html, name and bookmark through protected setters and add children.
 * items_html joins the children's html in order, so a parent can wrap its children's markup in its
 * own. The indexer, count and items_names read the children in insertion order.
 */
using System.Collections.Generic; 

namespace bravevex
{
    public class text_html_item
    {
        private string html_string;
        private string bookmark_string;
        private string name_string;
        private List<text_html_item> text_html_items;
        public text_html_item()
        {
            text_html_items = new List<text_html_item>();
        }

        public int count
        {
            get
            {
                return (text_html_items.Count);
            }
        }
        public string html
        {
            get
            {
                return (html_string);
            }
            protected set
            {
                html_string = value;
            }
        }
        public string name
        {
            get
            {
                return (name_string);
            }
            protected set
            {
                name_string = value;
            }
        }
        public string items_html
        {
            get
            {
                string temp;
                temp = "";
                foreach (text_html_item item in text_html_items)
                {
                    // Rebuilt on each read from whatever html each child holds at that moment; a
                    // child with null html adds nothing.
                    temp += item.html;
                }
                return (temp);
            }
        }
        public string bookmark
        {
            get
            {
                return (bookmark_string);
            }
            protected set
            {
                bookmark_string = value;
            }
        }

        public void add(text_html_item text_html_item_new_obj)
        {
            text_html_items.Add(text_html_item_new_obj);
        }
        /// <summary>
        /// An index outside 0 to count - 1 throws from the list indexer.
        /// </summary>
        public text_html_item this[int i_index]
        {
            get
            {
                return (text_html_items[i_index]);
            }
        }

        public List<string> items_names
        {
            get
            {
                List<string> list;
                list = new List<string>();
                foreach (text_html_item item in text_html_items)
                {
                    list.Add(item.name);
                }
                return (list);
            }
        }

    }
}
