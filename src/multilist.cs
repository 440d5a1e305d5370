/*
 * Stores key/value pairs as DictionaryEntry items in an ArrayList, so a key may appear many times
 * and insertion order is kept. Keys are matched by comparing their ToString text, while
 * remove_by_value matches values by reference. The integer indexer reads and writes the value at a
 * position; the string indexer reads the first match but writes to every match.
 */
using System;
using System.Collections;

namespace bravevex
{
 [Serializable] 
 public class multilist : ArrayList   
 {
 public multilist()
  {
  }
 public virtual  void Add(object obj_key, object obj_value)
 {
  DictionaryEntry item = new DictionaryEntry(obj_key,obj_value);
  this.Add(item);
 } // add

 public override void Remove(object obj_key)
     {
      ArrayList list_remove = new ArrayList();

      foreach(DictionaryEntry item in this)
       {
        // Matches are collected first and removed afterwards, because changing an ArrayList while
        // enumerating it throws.
        if(item.Key.ToString() ==  obj_key.ToString()) list_remove.Add(item);
       }
      foreach(object object_remove in list_remove)
       {
        base.Remove(object_remove);
       }
     }
public virtual object GetByIndex(int i)
{
return ((DictionaryEntry)base[i]).Value;
}
public virtual void SetByIndex(int i,object obj_value)
{
// DictionaryEntry is a struct, so the changed copy has to be stored back into the slot.
DictionaryEntry item = (DictionaryEntry)base[i];
item.Value = obj_value;
base[i] = item;
}
public object this[int i]
{
get {return GetByIndex(i); }
	set {SetByIndex(i,value);}
}
public virtual object this[string str_index]
{
 get 
 { 
  object result = null;
  foreach(DictionaryEntry item in this)
  {
   if(item.Key.ToString() == str_index)
     {
      result = item.Value;
      break;
     }
   } 
  return result;
  }
 set 
 { 
  int i;

  for(i=0;i < this.Count;i++)
   {
    DictionaryEntry item = (DictionaryEntry) base[i];   
     if(item.Key.ToString() == str_index)
      {
       item.Value = value;
       base[i] = item;
      }
   }

  }
 }

 /// <summary>
 /// Returns null rather than an empty list when no key matches.
 /// </summary>
 public  ArrayList   get_by_key (object object_new_key)
 {
  ArrayList array_list = null;

  for(int i=0;i < Count;i++)
   {
    DictionaryEntry entry = (DictionaryEntry) base[i];
    if(entry.Key.ToString() == object_new_key.ToString())
      {
       if(array_list == null) array_list = new ArrayList();
       array_list.Add(entry.Value);
      }
    }
  return array_list;
 } // get_by_key

public ArrayList   remove_by_value (object object_new_value)
 {
  ArrayList array_list = null;

  for(int i=0;i < Count;i++)
   {
    DictionaryEntry entry = (DictionaryEntry) base[i];
    // == on object compares references, so two boxed equal numbers do not match.
    if(entry.Value == object_new_value)
      {
       if(array_list == null) array_list = new ArrayList();
       array_list.Add(entry.Key);
       base.RemoveAt(i);
       // Stepping back keeps the index on the item that slid into the removed slot.
       i--;
      }
    }
  return array_list;
 } // remove_by_value
}  // multilist
} // ns
