namespace bravevex
{
	//
	// Журнал приложения под именем, которым его называют остальные файлы библиотеки.
	//
	public class log : AppLog
	{
	}
}
