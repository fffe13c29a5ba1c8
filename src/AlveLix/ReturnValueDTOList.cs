/*
 * Names a list of ReturnValueDTO with no added members.
 */
using System.Collections.Generic;

namespace AlveLix
{
    public class ReturnValueDTOList : List<ReturnValueDTO>
    {
    }
}
