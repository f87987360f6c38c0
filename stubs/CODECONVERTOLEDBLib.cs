// 替代实现：CODECONVERTOLEDBLib COM 组件。控件只创建、共享和释放它，因此是一个空类。
namespace CODECONVERTOLEDBLib
{
	public class objectClass
	{
	}
}
