// Imported by PropertyModel and PropertyConverters; none of its types are left in use.
namespace RuntimeEditor
{
}
