/*
 * Holds a tree of named values. Each node has a name, an untyped value and child nodes stored in a
 * multilist keyed by child name. Nodes are built with add and reached by position, by name or
 * through find_first_like. to_line renders a node as one compact line and to_string as an indented
 * multi-line listing. read_names copies the names of a second tree onto this one, pairing children
 * by position, and records structure_warning in status when the shapes disagree.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace bravevex
{
    [Serializable()]
    public class abstract_data
    {
        /// <summary>
        /// Flags for this node only. They are combined with |= in read_names, and nothing in this
        /// class clears them.
        /// </summary>
        private flags errors_flags;

        private string parameter_name;  
        private object parameter_value;

        /// <summary>
        /// Child nodes, each added with its own name as key. to_line, read_names and the int
        /// indexer reach them by position, while to_string and find_first_like enumerate them as
        /// DictionaryEntry items.
        /// </summary>
        multilist list;
        
        public flags status
        {
            get
            {
                return errors_flags;
            }
        }
        
        public enum flags
        {
            no_errors = 0x0,
            structure_warning = 0x01,
        }



        public abstract_data()
        {
            list = new multilist();
        }

        /// <summary>
        /// Copies the name and value, then adds each child of the source by position through add.
        /// The source's child nodes are passed on as they are, not rebuilt.
        /// </summary>
        public abstract_data(abstract_data abstract_data_new_message) : this()
        {
            name = abstract_data_new_message.name;
            parameter = abstract_data_new_message.parameter;  
            for (int i = 0; i < abstract_data_new_message.count; i++)
            {
                add(abstract_data_new_message[i]);
            }
        }

        public string name
        {
            get
            {                
                return parameter_name;
            }
            set
            {
                parameter_name = value;
            }
        }

        public object parameter
        {
            get
            {
                return parameter_value;
            }
            set
            {
                parameter_value = value;
            }
        }

        /// <summary>
        /// Returns the value as text with surrounding white space removed. A null value throws a
        /// NullReferenceException here.
        /// </summary>
        public string string_value
        {
            get
            {
                return parameter_value.ToString().Trim();
            }
            set
            {
                parameter_value = value;
            }
        }

        /// <summary>
        /// Never throws. A null value, text that is not a whole number, or a number outside the
        /// Int32 range all give 0; for example " 42 " gives 42 but "4.5" gives 0.
        /// </summary>
        public int int_value
        {
            get
            {                
                int i_ret_value = 0;
                try
                {
                    i_ret_value = Convert.ToInt32(parameter_value.ToString().Trim());
                }
                catch
                {
                }
                return i_ret_value;
            }

            set
            {
                parameter_value = value;
            }
        }

        public void add(string str_new_name, object obj_new_value)
        {
            abstract_data abstract_data_obj = new abstract_data();
            abstract_data_obj.name = str_new_name;
            abstract_data_obj.parameter = obj_new_value;
            add(abstract_data_obj); 
        }

        public void add(abstract_data abstract_data_new_obj)
        {
            list.Add(abstract_data_new_obj.name, abstract_data_new_obj);
        }

        public void remove(string str_new_name)
        {
            list.Remove(str_new_name);
        }

        public override string ToString()
        {
            return to_string(" ");
        }
        
        /// <summary>
        /// Builds " name: value( child, child )" recursively, adding the value part only when its
        /// trimmed text is non-empty. For example, node a=1 with children b (no value) and c=2
        /// gives " a: 1(  b, c: 2 )"; the double space comes from each child's own leading blank.
        /// </summary>
        public string to_line()
        {
            string str_ = " ";
            str_ += name;
            // A null parameter gives an empty value part.
            string str_p = Convert.ToString(parameter); 
            str_p = str_p.Trim(); 
            if ((str_p != null) && (str_p.Length != 0))
            {   
                str_ += ": "+ str_p;             
            }            
            for (int i = 0; i < list.Count; i++)
            {
                if (i == 0)
                {
                    str_ += "( ";
                }                

                str_ += ((abstract_data)list.GetByIndex(i)).to_line();
                
                if (i == (list.Count - 1))
                {
                    str_ += " )";
                }
                else
                {
                    str_ += ",";
                }
            } 
            return str_;
        }

        /// <summary>
        /// Each level writes a name line, then a value line with its runtime type name when the
        /// value is non-null, then recurses into the children with three more spaces of indent.
        /// ToString starts at one space.
        /// </summary>
        public string to_string(string str_new_indent)
        {
            string str_ret_val = "";           
            str_ret_val += "\r\n" + str_new_indent + "name: " + name;
            if (parameter != null)
            {
                str_ret_val += "\r\n" + str_new_indent + "value: " + parameter.ToString() + " type: " + parameter.GetType().Name;
            }            
            foreach (DictionaryEntry de_ in list)
            {
                str_ret_val += ((abstract_data)de_.Value).to_string(str_new_indent + "   ");
            } 
            return str_ret_val;
        }

        public abstract_data this[int i_index]
        {
            get
            {
                return (abstract_data)list.GetByIndex(i_index);
            }
            set
            {
                list.SetByIndex(i_index, value);
            }
        }

        public abstract_data this[string str_new_index]
        {
            get
            {
                return (abstract_data)list[str_new_index];
            }
            set
            {
                list[str_new_index] = value;
            }
        }

        public int count
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// Searches depth-first in pre-order: this node is tested before its children, and the
        /// first child subtree with a match ends the loop. The test is a substring match on the
        /// name, so an empty search string matches this node at once. Returns null when nothing
        /// matches.
        /// </summary>
        public abstract_data find_first_like(string str_new_name)
        {
            abstract_data abstract_data_find = null;

            if (name.IndexOf(str_new_name) != -1)
            {
                return this;
            }
            else
            {
                foreach (DictionaryEntry de_ in list)
                {
                    abstract_data_find = ((abstract_data)de_.Value).find_first_like(str_new_name);
                    if (abstract_data_find != null)
                    {
                        break;
                    }
                }                
            }
            return abstract_data_find;
        }

        /// <summary>
        /// Copies names only, never values. Children are paired by position, and once the template
        /// runs out its last child is reused: with 3 children here and 2 in the template, the pairs
        /// are 0-0, 1-1 and 2-1. When this node has children but the template has none, the
        /// children keep their names and this node gets structure_warning.
        /// </summary>
        public void read_names(abstract_data abstract_data_new_obj)
        {            
            parameter_name = abstract_data_new_obj.parameter_name;

            if((list.Count > 0) && (abstract_data_new_obj.list.Count == 0))
            {
                errors_flags |= flags.structure_warning;
            }

            int i = 0, i2 = 0;
            for (; (i < list.Count) && (abstract_data_new_obj.list.Count > 0) ; i++)
            {                
                ((abstract_data)list.GetByIndex(i)).read_names((abstract_data)abstract_data_new_obj.list.GetByIndex(i2));
                if (i2 < (abstract_data_new_obj.list.Count - 1))
                {
                    i2++;
                }

            }
            
        }

        public void clear()
        {
            list.Clear();
        }
    }
}
